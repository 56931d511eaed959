/*
 * Factory signature: builds a FunctionViewModel from a Function, with a callback that receives a
 * FunctionViewModel.
 */
using System;
using RalsaZo.Atlas.CommonClient.Compiler.Visitors;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FunctionEditor
{
    public delegate FunctionViewModel CreateFunctionDelegate(Function function, Action<FunctionViewModel> callback);
}
