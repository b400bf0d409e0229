/*
 * Builds, through DispatchProxy, an object that implements interface T and logs each call's method
 * name and arguments in Calls. It returns the result of the Answers entry registered for that
 * method name, or else a default: a completed Task, a Task<TResult> holding default(TResult), a
 * value type's default, or null. Tests read the arguments of a method's latest call back with
 * Call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace TraceApp.Tests.App
{
    /// <summary>
    /// A stand-in of any interface: records each call, answers from Answers by method name,
    /// otherwise with empty results (completed tasks, defaults).
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        public List<(string Name, object[] Args)> Calls { get; } = new List<(string, object[])>();

        public Dictionary<string, Func<object[], object>> Answers { get; } = new Dictionary<string, Func<object[], object>>();

        public T Object => (T)(object)this;

        public static Fake<T> Create() => (Fake<T>)(object)DispatchProxy.Create<T, Fake<T>>();

        /// <summary>
        /// Returns null when the method was never called, since the default tuple has null Args.
        /// </summary>
        public object[] Call(string name) => Calls.LastOrDefault(call => call.Name == name).Args;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Calls.Add((method.Name, args));
            // Answers are keyed by method name alone, so all overloads of a method share one
            // entry.
            if (Answers.TryGetValue(method.Name, out var answer))
            {
                return answer(args);
            }

            var type = method.ReturnType;
            if (type == typeof(Task))
            {
                return Task.CompletedTask;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var result = type.GetGenericArguments()[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result)
                    .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
            }

            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}
