/*
 * Loads XML documents embedded as manifest resources in the assembly that created the object. The
 * constructor captures that assembly and a namespace prefix, and each lookup joins the prefix and
 * a name to form the resource name.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace SeldeTec.Utility.Assemblies
{
    /// <summary>
    /// The manifest resources under one namespace of the assembly that creates this object.
    /// </summary>
    public class ManifestResources
    {
        private readonly Assembly _assembly;
        private readonly string _namespace;

        /// <summary>
        /// GetCallingAssembly reports the assembly of the method that called this one; if the
        /// constructor were inlined into its caller, the frame one step further up would be
        /// reported instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ManifestResources(string resourceNamespace)
        {
            if (resourceNamespace == null) { throw new ArgumentNullException("resourceNamespace"); }
            _assembly = Assembly.GetCallingAssembly();
            _namespace = resourceNamespace;
        }

        /// <summary>
        /// Loads the resource "namespace.name" as an XML document.
        /// </summary>
        public XmlDocument GetXmlDocument(string name)
        {
            // For example, namespace "App.Res" and name "a.xml" give "App.Res.a.xml".
            string resourceName = _namespace + "." + name;
            using (Stream stream = _assembly.GetManifestResourceStream(resourceName))
            {
                // GetManifestResourceStream returns null for an unknown name, which is turned here
                // into an exception naming the resource.
                if (stream == null)
                {
                    throw new FileNotFoundException("Manifest resource not found.", resourceName);
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(stream);
                return doc;
            }
        }
    }
}
