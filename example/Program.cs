// Plays the host's part for the TRfemGH plug-in, since Grasshopper can't run here: loads
// TRfemGH.dll from this program's folder the way Grasshopper loads a plug-in, lists its
// components, or runs a chain of them wired like components on a canvas.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace TRfemExample
{
    public static class Program
    {
        /// <summary>
        /// With no arguments it prints the plug-in's name and version and each component with its
        /// inputs, then returns 0; otherwise it runs the chain's parts in order and returns 2 at
        /// the first unknown component or input nickname.
        /// </summary>
        public static int Main(string[] args)
        {
            // Windows provides %appdata%, where the plug-in keeps its licence file.
            if (Environment.GetEnvironmentVariable("appdata") == null)
                Environment.SetEnvironmentVariable("appdata", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));

            var plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TRfemGH.dll"));
            // Abstract types are left out because Activator.CreateInstance can't build them; the
            // remaining types are instantiated afresh for the listing and again for each chain
            // part.
            var componentTypes = plugin.GetTypes().Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            if (args.Length == 0)
            {
                var info = (GH_AssemblyInfo)Activator.CreateInstance(plugin.GetTypes().First(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
                Console.WriteLine(info.Name + " " + info.Version);
                foreach (var component in componentTypes.Select(t => (GH_Component)Activator.CreateInstance(t)))
                    Console.WriteLine($"{component.Category} / {component.SubCategory.Trim()}: {component.Name} ({component.NickName}), inputs: {string.Join(", ", component.Params.Input.Select(p => p.NickName))}");
                return 0;
            }

            // NICK input=value ... [+ NICK input=value ...]
            var chain = new List<GH_Component>();
            // Arguments are joined by newlines and cut wherever a lone + stands between two
            // others, so BoxTet nx=3 + X v=@verts gives the parts [BoxTet, nx=3] and [X,
            // v=@verts], each led by a component nickname.
            foreach (var part in string.Join("\n", args).Split(new[] { "\n+\n" }, StringSplitOptions.None).Select(p => p.Split('\n')))
            {
                // A fresh instance is built for each part, so its inputs start empty and two parts
                // naming one component share no data.
                var component = componentTypes.Select(t => (GH_Component)Activator.CreateInstance(t)).FirstOrDefault(c => c.NickName == part[0]);
                if (component == null) { Console.WriteLine("No component " + part[0]); return 2; }
                foreach (var setting in part.Skip(1))
                {
                    var nick = setting.Split('=')[0];
                    // The value is everything after the first equals sign, so a=b=c gives nick a
                    // and value b=c.
                    var value = setting.Substring(nick.Length + 1);
                    var input = component.Params.Input.FirstOrDefault(p => p.NickName == nick);
                    if (input == null) { Console.WriteLine($"{component.NickName} has no input {nick}"); return 2; }
                    // @nick is a wire from that output of the latest earlier component that has it.
                    if (value.StartsWith("@"))
                        input.Data.AddRange(chain.AsEnumerable().Reverse().SelectMany(c => c.Params.Output).First(p => Label(p) == value.Substring(1)).Data);
                    else
                        input.Data.AddRange((input.Access == GH_ParamAccess.list ? value.Split(';') : new[] { value }).Select(item => Parse(input.Type, item)));
                }
                // Solving comes after all the settings and before the component joins the chain,
                // so later parts wire from these fresh outputs while a part can't wire from
                // itself.
                component.ComputeData();
                chain.Add(component);

                Console.WriteLine(component.NickName + ":");
                foreach (var level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                    foreach (var message in component.RuntimeMessages(level)) Console.WriteLine($"  {level}: {message}");
                if (!string.IsNullOrEmpty(component.Message)) Console.WriteLine("  Message: " + component.Message);
                foreach (var output in component.Params.Output) Console.WriteLine($"  {Label(output)}: {Show(output.Data)}");
            }
            return 0;
        }

        /// <summary>
        /// An output with an empty nickname goes by its full name, both for wires and in the
        /// printout.
        /// </summary>
        private static string Label(GH_Param param) => param.NickName == "" ? param.Name : param.NickName;

        /// <summary>
        /// Strings, booleans and colours are read whole, a colour as #RRGGBB or a name such as Red;
        /// every other type comes from comma-separated numbers read in the invariant culture, so
        /// decimals use a dot.
        /// </summary>
        private static object Parse(Type type, string text)
        {
            if (type == typeof(string)) return text;
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(Color)) return ColorTranslator.FromHtml(text);
            var n = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            // The cast truncates toward zero, so 2.9 gives 2.
            if (type == typeof(int)) return (int)n[0];
            if (type == typeof(double)) return n[0];
            if (type == typeof(Point3d)) return new Point3d(n[0], n[1], n[2]);
            if (type == typeof(Interval)) return new Interval(n[0], n[1]);
            // Any other type becomes a box on the world XY plane from x0,x1,y0,y1,z0,z1, for
            // example 0,1,0,2,0,3.
            return new Box(Plane.WorldXY, new Interval(n[0], n[1]), new Interval(n[2], n[3]), new Interval(n[4], n[5]));
        }

        // A mesh shows as its counts; a list shows its length and its first items.
        private static string Show(List<object> data)
        {
            var items = data.Select(d => d is Mesh m ? $"mesh of {m.Vertices.Count} vertices and {m.Faces.Count} faces" : Convert.ToString(d, CultureInfo.InvariantCulture)).ToList();
            var shown = string.Join("; ", items.Take(8)) + (items.Count > 8 ? "; ..." : "");
            // One item prints bare; other counts get a prefix, so 27 points show as [27] and eight
            // of them followed by ..., and an empty list shows as [0].
            return items.Count == 1 ? shown : $"[{items.Count}] {shown}".TrimEnd();
        }
    }
}
