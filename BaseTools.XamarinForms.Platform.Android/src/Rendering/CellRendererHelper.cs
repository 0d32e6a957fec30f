/*
 * Finds the Xamarin.Forms registrar's static Registered object and its GetHandler method by
 * reflection, then uses them to get a CellRenderer for a cell's runtime type. The constructor does
 * the lookup once, and DetermineRenderer returns null if any lookup step failed.
 */
using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace BaseTools.XamarinForms.Platform.Rendering
{
    internal class CellRendererHelper
    {
        static CellRendererHelper _instance;
        readonly object _registeredObject;
        readonly MethodInfo _handlerMethod;

        public CellRendererHelper()
        {
            // Passing false makes a missing type return null instead of throwing, so the helper
            // simply stays inactive.
            var registrarType = Type.GetType("Xamarin.Forms.Registrar, Xamarin.Forms.Core", false);
            if (registrarType != null)
            {
                var registeredProperty = registrarType.GetTypeInfo().GetDeclaredProperty("Registered");
                if (registeredProperty != null)
                {
                    _registeredObject = registeredProperty.GetValue(null);

                    if (_registeredObject != null)
                    {
                        // Takes the first runtime method named GetHandler, whatever its overloads;
                        // it is later invoked with a single Type argument.
                        _handlerMethod = _registeredObject.GetType().GetRuntimeMethods().FirstOrDefault(m => m.Name == "GetHandler");

                        if (_handlerMethod != null)
                            IsActual = true;
                    }
                }
            }
        }

        /// <summary>
        /// Created lazily without locking, so concurrent first calls may each build an instance.
        /// </summary>
        public static CellRendererHelper Instance => _instance ?? (_instance = new CellRendererHelper());

        public bool IsActual { get; private set; }

        public CellRenderer DetermineRenderer(Cell cell)
        {
            CellRenderer result = null;
            if (IsActual)
                result = (CellRenderer)_handlerMethod.Invoke(_registeredObject, new object[] { cell.GetType() });
            return result;
        }
    }
}
