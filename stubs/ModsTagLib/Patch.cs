// Stand-in for ModsTagLib's patch registration (BasePatch, StarterPatch, DynamicPatch), handing on
// to Harmony: BasePatch.New(P, T, "M", X) applies the method X_M of P to T.M under the Harmony id
// of the mod entry at the time of patching.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace ModsTagLib.Unity
{
    public enum PatchTypes { Prefix, Postfix, Transpiler }

    public class BasePatch
    {
        private readonly MethodBase m_original;
        private readonly MethodInfo m_patch;
        private readonly PatchTypes m_type;

        private BasePatch(MethodBase original, MethodInfo patch, PatchTypes type)
        {
            m_original = original;
            m_patch = patch;
            m_type = type;
        }

        /// <summary>
        /// methodName is the target's method name as compiled (a property getter is "get_Name").
        /// </summary>
        public static BasePatch New(Type patchClass, Type original, string methodName, PatchTypes type)
        {
            string patchName = type + "_" + methodName;
            var patch = patchClass.GetMethod(patchName, AccessTools.all)
                ?? throw new MissingMethodException(patchClass.FullName, patchName);
            var target = AccessTools.GetDeclaredMethods(original).FirstOrDefault(m => m.Name == methodName)
                ?? AccessTools.Method(original, methodName)
                ?? throw new MissingMethodException(original.FullName, methodName);
            return new BasePatch(target, patch, type);
        }

        /// <summary>
        /// Applies the patch under harmony's id unless that id already has it on the target.
        /// </summary>
        internal void Apply(Harmony harmony)
        {
            var info = Harmony.GetPatchInfo(m_original);
            var present = m_type == PatchTypes.Prefix ? info?.Prefixes : m_type == PatchTypes.Postfix ? info?.Postfixes : info?.Transpilers;
            if (present != null && present.Any(p => p.owner == harmony.Id && p.PatchMethod == m_patch))
                return;
            var hm = new HarmonyMethod(m_patch);
            harmony.Patch(m_original,
                prefix: m_type == PatchTypes.Prefix ? hm : null,
                postfix: m_type == PatchTypes.Postfix ? hm : null,
                transpiler: m_type == PatchTypes.Transpiler ? hm : null);
        }

        internal void Remove(Harmony harmony) => harmony.Unpatch(m_original, m_patch);

        public override string ToString() => $"{m_patch.DeclaringType.FullName}.{m_patch.Name} -> {m_original.DeclaringType.FullName}.{m_original.Name}";
    }

    /// <summary>
    /// A group of patches applied and removed together, under the mod entry's Harmony id as it is
    /// when Patch runs.
    /// </summary>
    public class PatchGroup
    {
        private readonly List<BasePatch> m_patches = new List<BasePatch>();
        private readonly List<Harmony> m_applied = new List<Harmony>();
        protected readonly Starter m_starter;

        internal PatchGroup(Starter starter) => m_starter = starter;

        public void Add(BasePatch p) => m_patches.Add(p);

        /// <summary>
        /// Applies every patch not yet applied; a patch that fails is logged and the rest still go
        /// on. Throws the first failure afterwards.
        /// </summary>
        public void Patch()
        {
            var harmony = new Harmony(m_starter.ModEntry.Info.Id);
            if (!m_applied.Any(h => h.Id == harmony.Id)) m_applied.Add(harmony);
            Exception first = null;
            foreach (var p in m_patches)
                try { p.Apply(harmony); }
                catch (Exception e)
                {
                    m_starter.Log.ERROR($"patch {p} failed");
                    m_starter.Log.FAIL(e);
                    first ??= e;
                }
            if (first != null) throw first;
        }

        /// <summary>
        /// Removes these patches under every id they were applied with.
        /// </summary>
        internal void Unpatch()
        {
            foreach (var h in m_applied)
                foreach (var p in m_patches)
                    p.Remove(h);
            m_applied.Clear();
        }
    }

    /// <summary>
    /// The mod's patches, filled in Starter.Patch: applied when the mod is enabled, removed when it
    /// is disabled.
    /// </summary>
    public class StarterPatch : PatchGroup
    {
        internal StarterPatch(Starter starter) : base(starter) { }
    }

    /// <summary>
    /// A named group the mod applies itself at run time (Patch again is harmless); removed when the
    /// mod is disabled.
    /// </summary>
    public class DynamicPatch : PatchGroup
    {
        public readonly string Name;

        /// <summary>
        /// A null starter (a mod's own instance field is still unset while the base constructor
        /// runs Patch) means the starter being constructed.
        /// </summary>
        public DynamicPatch(Starter starter, string name) : base(starter ?? Starter.instance)
        {
            Name = name;
            m_starter.DynamicPatches.Add(this);
        }
    }
}
