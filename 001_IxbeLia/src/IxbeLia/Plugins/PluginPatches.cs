/*
 * Finds Harmony patches by the assembly that declares their patch methods, either to remove them
 * or to count the methods they touch. Both walk every patched method Harmony reports and check
 * prefixes, postfixes, transpilers and finalizers.
 */
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TerraAngel;

namespace IxbeLia.Plugins
{
    public static class PluginPatches
    {
        /// <summary>
        /// Removes every patch whose patch method lives in the given assembly.
        /// </summary>
        public static int RemovePatchesOf(Assembly assembly)
        {
            int removed = 0;
            // Iterates a copy, because unpatching changes the set of patched methods during the
            // loop.
            foreach (MethodBase method in Harmony.GetAllPatchedMethods().ToList())
            {
                var patches = Harmony.GetPatchInfo(method);
                if (patches == null)
                    continue;

                // Matching patches are collected into a list first, since each Unpatch changes
                // this method's patch info.
                foreach (var patch in patches.Prefixes.Concat(patches.Postfixes)
                        .Concat(patches.Transpilers).Concat(patches.Finalizers)
                        .Where(p => p.PatchMethod?.DeclaringType?.Assembly == assembly).ToList())
                {
                    try
                    {
                        // Unpatching under the patch's own owner ID; a failure is logged and the
                        // loop goes on, so removed counts only successful removals.
                        new Harmony(patch.owner).Unpatch(method, patch.PatchMethod);
                        removed++;
                    }
                    catch (Exception ex)
                    {
                        PluginLog.Error("Could not remove a patch of " + method.Name + ": " + ex.Message, ex);
                    }
                }
            }
            return removed;
        }

        public static int CountPatchedBy(Assembly assembly)
        {
            int count = 0;
            foreach (MethodBase method in Harmony.GetAllPatchedMethods())
            {
                var patches = Harmony.GetPatchInfo(method);
                if (patches == null)
                    continue;

                if (patches.Prefixes.Concat(patches.Postfixes).Concat(patches.Transpilers).Concat(patches.Finalizers)
                    .Any(p => p.PatchMethod?.DeclaringType?.Assembly == assembly))
                {
                    // Counts methods, not patches: a method with both a prefix and a postfix from
                    // the assembly adds one.
                    count++;
                }
            }
            return count;
        }
    }
}
