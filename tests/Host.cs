/*
 * Extension methods drive a component in tests: Solve replaces the data of each named input, then
 * solves and hands back the same component so outputs can be read off it, Out collects an output's
 * items found by nickname or name, and Errors and Warnings filter the runtime messages by level.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

namespace TRfemGH.Tests
{
    /// <summary>
    /// Wires inputs and reads outputs by nickname, as the example does.
    /// </summary>
    internal static class Host
    {
        public static T Solve<T>(this T component, params (string Input, object Value)[] inputs) where T : GH_Component
        {
            foreach (var (nick, value) in inputs)
            {
                var data = component.Params.Input.First(p => p.NickName == nick).Data;
                data.Clear();
                // A string is an IEnumerable of chars, so it is kept as one item, while arrays and
                // lists spread into their items.
                data.AddRange(value is IEnumerable items && !(value is string) ? items.Cast<object>() : new[] { value });
            }
            component.ComputeData();
            return component;
        }

        public static List<T> Out<T>(this GH_Component component, string nick) => component.Params.Output.First(p => p.NickName == nick || p.Name == nick).Data.Cast<T>().ToList();

        public static IList<string> Errors(this GH_Component component) => component.RuntimeMessages(GH_RuntimeMessageLevel.Error);

        public static IList<string> Warnings(this GH_Component component) => component.RuntimeMessages(GH_RuntimeMessageLevel.Warning);
    }
}
