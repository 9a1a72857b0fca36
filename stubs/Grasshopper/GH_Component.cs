// Stand-in for Grasshopper's SDK. No registry serves it and the host program is not rebuilt, so
// this plain stand-in holds only the members that the TRfemGH components and the example call:
// enough for a component to register its parameters, read its inputs and set its outputs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }

    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }

    /// <summary>
    /// What a plug-in tells the host about itself.
    /// </summary>
    public abstract class GH_AssemblyInfo
    {
        public abstract string Name { get; }
        public abstract string Version { get; }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
    }

    /// <summary>
    /// One input or output of a component, with the type of its items.
    /// </summary>
    public class GH_Param
    {
        public string Name, NickName, Description;
        public GH_ParamAccess Access;
        public Type Type;
        public bool Optional;
        // The items set on the parameter, by a wire or by the solve.
        public List<object> Data = new List<object>();
        // The items an input falls back to when it has no data; null where it has no default.
        public List<object> Default;
    }

    public class GH_ComponentParamServer
    {
        public List<GH_Param> Input { get; } = new List<GH_Param>();
        public List<GH_Param> Output { get; } = new List<GH_Param>();
    }

    public abstract class GH_Component
    {
        private readonly List<Tuple<GH_RuntimeMessageLevel, string>> messages = new List<Tuple<GH_RuntimeMessageLevel, string>>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public string Name { get; }
        public string NickName { get; }
        public string Description { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public string Message { get; set; }
        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        public abstract Guid ComponentGuid { get; }
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;
        public virtual bool IsBakeCapable => true;

        /// <summary>
        /// The absolute tolerance of a default document.
        /// </summary>
        public static double DocumentTolerance() => 0.001;

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => messages.Add(Tuple.Create(level, text));

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => messages.Where(m => m.Item1 == level).Select(m => m.Item2).ToList();

        /// <summary>
        /// Clears the earlier outputs and messages and solves once.
        /// </summary>
        public void ComputeData()
        {
            foreach (var output in Params.Output) output.Data.Clear();
            messages.Clear();
            // SolveInstance runs even when an input that isn't Optional has no data, and GetData
            // then returns false; Grasshopper instead skips the solve and warns that the input
            // failed to collect data.
            SolveInstance(new DataAccess(this));
        }

        public abstract class GH_ParamManager
        {
            private readonly List<GH_Param> parameters;

            internal GH_ParamManager(List<GH_Param> parameters) { this.parameters = parameters; }

            public GH_Param this[int index] => parameters[index];

            public void AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access, typeof(int));
            public void AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access, typeof(double));
            public void AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access, typeof(Point3d));

            protected void Add(string name, string nickname, string description, GH_ParamAccess access, Type type, IEnumerable defaults = null)
            {
                parameters.Add(new GH_Param { Name = name, NickName = nickname, Description = description, Access = access, Type = type, Default = defaults?.Cast<object>().ToList() });
            }
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(List<GH_Param> parameters) : base(parameters) { }

            public void AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => Add(name, nickname, description, access, typeof(int), new[] { @default });
            public void AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<int> @default) => Add(name, nickname, description, access, typeof(int), @default);
            public void AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<double> @default) => Add(name, nickname, description, access, typeof(double), @default);
            public void AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => Add(name, nickname, description, access, typeof(bool), new[] { @default });
            public void AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access, typeof(string));
            public void AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access, typeof(Interval));
            public void AddBoxParameter(string name, string nickname, string description, GH_ParamAccess access, Box @default) => Add(name, nickname, description, access, typeof(Box), new[] { @default });
            public void AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<Color> @default) => Add(name, nickname, description, access, typeof(Color), @default);
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(List<GH_Param> parameters) : base(parameters) { }

            public void AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access, typeof(bool));
            public void AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access, typeof(Mesh));
            public void Register_StringParam(string name, string nickname, string description) => Add(name, nickname, description, GH_ParamAccess.item, typeof(string));
        }

        private class DataAccess : IGH_DataAccess
        {
            private readonly GH_Component component;

            public DataAccess(GH_Component component) { this.component = component; }

            // An input's own data, else its default; null when it has neither.
            private List<object> Given(int index)
            {
                var input = component.Params.Input[index];
                return input.Data.Count > 0 ? input.Data : input.Default;
            }

            private static T As<T>(object item) => item is T value ? value : (T)Convert.ChangeType(item, typeof(T));

            public bool GetData<T>(int index, ref T destination)
            {
                var items = Given(index);
                if (items == null || items.Count == 0) return false;
                // Only the first item is read, and the component solves once; in Grasshopper an
                // item input given several items makes the component solve once per item.
                destination = As<T>(items[0]);
                return true;
            }

            public bool GetDataList<T>(int index, List<T> list)
            {
                var items = Given(index);
                if (items == null) return false;
                list.AddRange(items.Select(As<T>));
                return true;
            }

            public bool SetData(int index, object data) => SetDataList(index, new[] { data });

            public bool SetDataList(int index, IEnumerable data)
            {
                var output = component.Params.Output[index].Data;
                output.Clear();
                output.AddRange(data.Cast<object>());
                return true;
            }
        }
    }
}
