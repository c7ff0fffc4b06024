/*
 * Reaches DalbeVan.Program's private static fields and methods by reflection, and reads the
 * resources embedded in its assembly, for the DalbeVan tests. NewDir gives each test its own empty
 * temp folder, and AssertWritten compares every embedded payload file with the copy in a folder.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace DalbeVan.Tests
{
    // The program's own statics, reached by reflection, and what its build embeds.
    static class Payload
    {
        internal static readonly Assembly Asm = typeof(DalbeVan.Program).Assembly;
        internal static string[] Names { get { return (string[])Field("PayloadNames"); } }

        internal static object Field(string name)
        {
            return typeof(DalbeVan.Program).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        internal static object Call(string name, params object[] args)
        {
            try { return typeof(DalbeVan.Program).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        internal static byte[] Bytes(string name)
        {
            using (var s = Asm.GetManifestResourceStream(name))
            using (var m = new MemoryStream())
            {
                // A name with no embedded resource gives null. AssertWritten checks for that
                // before it compares bytes.
                if (s == null) return null;
                s.CopyTo(m);
                return m.ToArray();
            }
        }

        internal static string NewDir()
        {
            // A GUID in the name makes each folder unique. The folders are not deleted afterwards.
            string dir = Path.Combine(Path.GetTempPath(), "dalbevan-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // All eight embedded and written byte for byte.
        internal static void AssertWritten(string dir)
        {
            foreach (string name in Names)
            {
                Assert.NotNull(Bytes(name));
                Assert.Equal(Bytes(name), File.ReadAllBytes(Path.Combine(dir, name)));
            }
        }
    }
}
