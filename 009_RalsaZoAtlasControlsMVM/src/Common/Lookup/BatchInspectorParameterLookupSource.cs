/*
 * Supplies the lookup menu for a batch statement parameter. GetItems returns a "Pick..." entry
 * first, then a "Names" group with one constant entry per control name from the inspector's
 * controller. Each name's value is formatted as a text expression. Choosing "Pick..." calls
 * OnPickRange. That method returns a TaskCompletionSource at once, and later completes it on the
 * view's dispatcher with the value from the range-pick callback, or faults it on any error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Forms;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements;
using System.Threading.Tasks;
using RalsaZo.Atlas.CommonClient.AddIn.BatchOperations;

namespace RalsaZo.Atlas.Controls.MVM.Common.Lookup
{
    public class BatchInspectorParameterLookupSource : LookupItemSource
    {
        public BatchInspectorParameterLookupSource
        (
            BatchInspectorViewModel inspector, 
            StatementViewModel statement, 
            PickControlDelegate pickRangeCallback
        )
        {
            Inspector = inspector;
            Statement = statement;
            PickRangeCallback = pickRangeCallback;
        }

        private BatchInspectorViewModel Inspector { get; }
        private StatementViewModel Statement { get; }
        private PickControlDelegate PickRangeCallback { get; }

        IEnumerable<LookupItemViewModel> LookupItemSource.GetItems()
        {
            var ret = new List<LookupItemViewModel>();

            // Pick implementation.
            ret.Add(new LookupItemViewModel("Pick...", OnPickRange));

            var comparer = StringComparer.OrdinalIgnoreCase;
            Dictionary<string, LookupItemViewModel> alreadyUsed = new Dictionary<string, LookupItemViewModel>(comparer);
            
            // Control names.
            var namesParent = new LookupItemViewModel("Names");
            var nameItems =
                Inspector.Atlas.Core.GetControlNames().Select
                (
                    value=>
                    { 
                        // The label is the raw name, while the constant value is that name
                        // formatted by StatementExpressionResolver.
                        string expr = StatementExpressionResolver.FormatTextExpression(value);
                        return new LookupItemViewModel(value, expr);
                    }
                );
            foreach (var nameItem in nameItems)
            {
                namesParent.Children.Add(nameItem);
                alreadyUsed[nameItem.Label] = nameItem;
            }

            // An empty group is left out, so with no control names the menu holds just the pick
            // entry.
            if (namesParent.Children.Any())
            {
                ret.Add(namesParent);
            }

            // Collect the parent statements.
            var parentStatement = Statement.ParentStatement;
            var parentStatements = new List<StatementViewModel>();
            while (parentStatement != null)
            {
                parentStatements.Add(parentStatement);
                parentStatement = parentStatement.ParentStatement;
            }            

            return ret;
        }

        /// <summary>
        /// Returns immediately. The caller waits on the returned source's Task, which completes
        /// when the pick continuation runs and faults if any step throws.
        /// </summary>
        private TaskCompletionSource<LookupItemViewModel.Result> OnPickRange()
        {
            var tcs = new TaskCompletionSource<LookupItemViewModel.Result>();
            try
            {
                var dispatcher = Inspector.Atlas.View.GetDispatcher();
                if (dispatcher != null)
                {
                    // InvokeAsync queues the pick onto the view's dispatcher thread without
                    // blocking the caller.
                    dispatcher.InvokeAsync(() =>
                    {
                        try
                        {
                            PickRangeCallback("Pick",
                                (value) =>
                                {
                                    try
                                    {
                                        // Null or blank input completes with success false and
                                        // empty text. For " =A1 ", trimming gives "=A1", the
                                        // equals sign is dropped, and "A1" is formatted as a text
                                        // expression with success true.
                                        string text = value?.Trim() ?? string.Empty;
                                        bool success = false;
                                        if (!string.IsNullOrWhiteSpace(text))
                                        {
                                            // Strip off a leading equals sign.
                                            if (text[0] == '=')
                                            {
                                                text = text.Substring(1);
                                            }

                                            success = true;

                                            // Format the picked value as a text expression.
                                            text = StatementExpressionResolver.FormatTextExpression(text);
                                        }

                                        tcs.SetResult(new LookupItemViewModel.Result(success, text));
                                    }
                                    catch (Exception ex)
                                    {
                                        tcs.SetException(ex);
                                    }
                                });
                        }
                        catch (Exception ex)
                        {
                            tcs.SetException(ex);
                        }
                    });
                }
                else
                {
                    // Thrown only to reach the outer catch, which faults the task instead of
                    // letting the error escape.
                    throw new Exception("Failed to get dispatcher for thread.");
                }
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }

            return tcs;
        }
    }
}
