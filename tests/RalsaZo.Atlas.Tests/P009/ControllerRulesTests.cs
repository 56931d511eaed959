/*
 * Tests AtlasController and ApplicationState rules against doubles built on RealProxy. Fake<T>
 * intercepts every call on its interface, logs it in Calls as the method name with its joined
 * arguments, and answers from On by method name, so a test scripts a property through its get_
 * accessor. An unanswered call returning an interface gets a nested fake, cached per method name,
 * so repeated calls return the same object. A value type gets its zero value, and any other
 * reference type gets null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Serialization;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM;
using RalsaZo.Atlas.Controls.MVM.Projects;
using Xunit;

namespace RalsaZo.Atlas.Tests.P009
{
    public class ControllerRulesTests
    {
        /// <summary>
        /// Test double for a host interface: records calls, answers from On, otherwise returns the
        /// return type's default (a nested double for an interface, the same one each time).
        /// </summary>
        internal class Fake<T> : RealProxy where T : class
        {
            /// <summary>
            /// Keyed by method name alone, so overloads sharing a name also share one nested fake.
            /// </summary>
            private readonly Dictionary<string, object> _nested = new Dictionary<string, object>();
            /// <summary>
            /// The answer receives the call's argument array, and whatever it returns is handed
            /// back as the call's result, with no type check.
            /// </summary>
            public readonly Dictionary<string, Func<object[], object>> On = new Dictionary<string, Func<object[], object>>();
            public readonly List<string> Calls = new List<string>();

            public Fake() : base(typeof(T)) { }

            public T Object => (T)GetTransparentProxy();

            /// <summary>
            /// Every call made through the transparent proxy arrives here. The reply is a
            /// ReturnMessage with the result and no out arguments.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (MethodInfo)call.MethodBase;
                // string.Join renders each argument with ToString (null as empty), and tests match
                // these strings, e.g. with StartsWith.
                Calls.Add(method.Name + "(" + string.Join(",", call.Args) + ")");
                object result = null;
                if (On.TryGetValue(method.Name, out var answer)) result = answer(call.Args);
                else if (method.ReturnType.IsInterface)
                {
                    if (!_nested.TryGetValue(method.Name, out result))
                    {
                        // The return type is only known per call, so Fake<> is closed over it
                        // through reflection.
                        var fake = (RealProxy)Activator.CreateInstance(typeof(Fake<>).MakeGenericType(method.ReturnType));
                        _nested[method.Name] = result = fake.GetTransparentProxy();
                    }
                }
                else if (method.ReturnType.IsValueType && method.ReturnType != typeof(void)) result = Activator.CreateInstance(method.ReturnType);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void RenameControl_RejectsNameWithSpace()
        {
            var core = new Fake<IAddInCore>();
            var addIn = new Fake<IAddInAtlas>();
            var io = new Fake<IAtlasIO>();
            var documents = new DocumentQueryManager();
            // The query is deserialized from XML carrying only its title, so the document holds
            // Report1 before the rename attempt.
            documents.SaveQuery("Report1", AtlasSerializer.Xml.ReadObject<ClientQuery>(
                "<ClientQuery xmlns=\"http://www.uploader.example/JetUploader10\"><ContentControlTitle>Report1</ContentControlTitle></ClientQuery>"));
            // The controller reads the query manager through the DocumentQueryManager property,
            // which is scripted here by its getter's name.
            addIn.On["get_DocumentQueryManager"] = a => documents;
            io.On["LoadUserSettings"] = a => new AtlasUserSettings();
            // No view: renaming shows nothing, and IAddInView's WPF types do not load under Mono.
            var controller = new AtlasController(core.Object, addIn.Object, null, new Fake<IAddInRibbon>().Object, io.Object, () => null);

            // A name containing a space is refused: the call returns false, the core gets no
            // RenameControlName call, and Report1 keeps its saved query.
            Assert.False(controller.RenameControl("Report1", "Total Sales"));
            Assert.DoesNotContain(core.Calls, c => c.StartsWith("RenameControlName"));
            Assert.NotNull(documents.GetQuery("Report1"));
        }

        [Fact]
        public void LoadLicense_NonDesignerLicenceDisablesAddingUploads()
        {
            var state = new ApplicationState(null);
            state.Initialize(HostAppType.Excel);

            // In both calls, IsUploadLicensed follows the boolean passed with the licence, while
            // CanAddUpload follows whether the capabilities are Designer.
            state.LoadLicense(new LicTypeAccessVisibility(LicenseCapabilities.Standard), true);
            Assert.False(state.CanAddUpload);
            Assert.False(state.CanCreateCache);
            Assert.True(state.IsUploadLicensed);

            state.LoadLicense(new LicTypeAccessVisibility(LicenseCapabilities.Designer), false);
            Assert.True(state.CanAddUpload);
            Assert.False(state.IsUploadLicensed);
        }
    }
}
