/*
 * Supplies assemblies that the runtime fails to locate by loading them from manifest resources
 * embedded in this same assembly. Initialize subscribes one instance's handler to the current
 * AppDomain's AssemblyResolve event, guarded by a static flag. On each request the handler reduces
 * the requested name to its simple name and derives a resource name from an MD5 hash of it. It
 * then loads that resource's bytes as an assembly and caches it by simple name in a Hashtable,
 * which later requests for the same name reuse.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace EmbeddedAssemblyLoading
{

    internal class EmbeddedAssemblyResolver
    {
        #region Private members

        /// <summary>
        /// Cache of loaded assemblies keyed by simple name, created lazily on the first resolve
        /// request; requests differing only in version, culture or key share one entry.
        /// </summary>
        private Hashtable loadedAssemblies;
        #endregion

        #region Construction

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public EmbeddedAssemblyResolver()
        {
            AppDomain currentDomain = System.AppDomain.CurrentDomain;
            currentDomain.AssemblyResolve += new System.ResolveEventHandler(this.ResolveAssembly);
        }
        #endregion

        #region Initialization

        private static bool initialized = false;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
            // The flag keeps repeated Initialize calls from subscribing more handlers, since each
            // constructed instance adds its own handler to the event.
            if (!initialized)
            {
                initialized = true;
                new EmbeddedAssemblyResolver();
            }
        }
        #endregion

        /// <summary>
        /// The entry point for assembly event resolution.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private System.Reflection.Assembly ResolveAssembly(object sender, System.ResolveEventArgs args)
        {
            if (loadedAssemblies == null)
            {
                loadedAssemblies = new Hashtable();
            }
            // Only a cache miss leads to a resource lookup; a hit goes straight to the return
            // below.
            if (loadedAssemblies[GetShortAssemblyName(args.Name.Trim())] == null)
            {
                try
                {
                    RSACryptoServiceProvider.UseMachineKeyStore = true;

                    MD5 md5 = new MD5CryptoServiceProvider();
                    byte[] src = Encoding.Unicode.GetBytes(GetShortAssemblyName(args.Name.Trim()));

                    // The resource name is a fixed prefix plus the base64 MD5 hash of the UTF-16
                    // simple name, so whatever embeds the resources must name them with the same
                    // prefix, encoding and hash.
                    string resourceName = "b0494a1f-4bd3-" + Convert.ToBase64String(md5.ComputeHash(src));
                    Stream stream = typeof(EmbeddedAssemblyResolver).Assembly.GetManifestResourceStream(resourceName);

                    if (stream != null)
                    {
                        try
                        {
                            BinaryReader binaryReader = new BinaryReader(stream);
                            binaryReader.BaseStream.Position = 0;

                            // Reads the whole resource into a single buffer sized by the stream
                            // length.
                            byte[] buf = new byte[stream.Length];
                            binaryReader.Read(buf, 0, buf.Length);
                            binaryReader.Close();

                            Assembly assembly = Assembly.Load(buf);

                            // The entry is keyed by the loaded assembly's own simple name; if that
                            // differs from the requested name, the lookup below misses. A key
                            // already present makes Add throw, and the catch swallows it.
                            loadedAssemblies.Add(GetShortAssemblyName(assembly.FullName.Trim()), assembly);
                        }
                        catch { }
                    }
                }
                catch (System.Exception)
                {
                }
            }

            // Returns the cached assembly or null, and null tells the runtime this handler could
            // not resolve the name.
            try
            {
                string assemblyToFind = args.Name.Trim();

                string alternativeName = GetShortAssemblyName(assemblyToFind);

                Assembly assembly = null;
                if (loadedAssemblies[alternativeName] != null)
                {
                    assembly = (Assembly)loadedAssemblies[alternativeName];
                }

                return assembly;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Returns the extracting of an assembly name removing strong naming information.
        /// This allows to avoid version conflicts.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetShortAssemblyName(string nameOfAssembly)
        {

            string returnValue = nameOfAssembly.Trim();
            int attributesLength = returnValue.IndexOf(',');
            if (attributesLength >= 0)
                returnValue = returnValue.Substring(0, attributesLength);

            return returnValue;
        }
    }

}
