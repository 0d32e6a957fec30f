/*
 * Fakes backend outcomes for testing. Simulate<T> waits two seconds and then, depending on the
 * mode of the shared Instance, throws a plain exception, returns an empty value of T, or throws an
 * ApiException with an error kind. In disabled mode it throws at once, before any delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Exceptions;

namespace Elvinia.Tickets.Data.Services
{
    public class DataSimulator
    {
        public static readonly DataSimulator Instance = new DataSimulator();

        public SimulationMode Mode { get; set; }

        public bool IsEnabled
        {
            get { return Mode != SimulationMode.SimulatorDisabled; }
        }

        public async Task<T> Simulate<T>()
        {
            if (!IsEnabled)
            {
                throw new InvalidOperationException("Simulator can't be used as it wasn't enabled.");
            }

            await Task.Delay(2000);

            switch (Instance.Mode)
            {
                case SimulationMode.SimulateExceptionWhileExecuting:
                    {
                        throw new Exception("Test exception");
                    }
                case SimulationMode.SimulateEmptyData:
                    {
                        // For a T that is not enumerable the result stays default: null for
                        // reference types and zero for value types.
                        T result = default(T);
                        var type = typeof(T).GetTypeInfo();

                        var enumerableInterface = type.GetInterface("IEnumerable");

                        if (enumerableInterface != null)
                        {
                            // An interface cannot be instantiated, so a List<> is built from its
                            // generic arguments. For example, IEnumerable<int> yields an empty
                            // List<int>.
                            if (type.IsInterface)
                            {
                                typeof(T).GetGenericTypeDefinition();
                                result = (T)Activator.CreateInstance(
                                    typeof(List<>)
                                    .MakeGenericType(type.GetGenericArguments()));
                            }
                            else
                            {
                                // Concrete collection types are created through their public
                                // parameterless constructor.
                                result = (T)Activator.CreateInstance(typeof(T));
                            }
                        }

                        return result;
                    }
            }
            // Modes not handled by the switch end here. Only no-internet maps to a specific error
            // kind; the rest report Unknown.
            var errorType = ErrorKind.Unknown;

            if (Instance.Mode == SimulationMode.SimulateNoInternetAccess)
            {
                errorType = ErrorKind.NoInternetConnection;
            }
            throw new ApiException("test", errorType);
        }
    }
}
