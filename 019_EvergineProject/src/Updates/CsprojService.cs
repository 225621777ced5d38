/*
 * Adds or updates NuGet PackageReference items in an MSBuild project file. The path overload loads
 * the XML, lets the document overload change it, then writes it back indented, omitting the XML
 * declaration for SDK-style projects. Existing references are matched by their Include id and have
 * their Version attribute or Version child element overwritten. New ids are appended to the
 * ItemGroup that holds the first existing reference, or to a new ItemGroup added to the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NuGet.Packaging.Core;
using System.Xml;
using System.Xml.Linq;

namespace Evergine.Project.Updates
{
    public class CsprojService
    {
        public void AddOrUpdatePackageReferences(string csprojPath, IEnumerable<PackageIdentity> packages)
        {
            if (!File.Exists(csprojPath))
            {
                // Fails before anything is read or written.
                throw new ArgumentException("The project file '" + csprojPath + "' can not be found.", nameof(csprojPath));
            }

            var document = XDocument.Load(csprojPath);

            this.AddOrUpdatePackageReferences(document, packages);

            var writerSettings = new XmlWriterSettings();
            // SDK-style files are written without an XML declaration.
            writerSettings.OmitXmlDeclaration = this.IsSdkProject(document);
            writerSettings.Indent = true;
            using (var writer = XmlWriter.Create(csprojPath, writerSettings))
            {
                document.Save(writer);
            }
        }

        public void AddOrUpdatePackageReferences(XDocument document, IEnumerable<PackageIdentity> packages)
        {
            // Every lookup and new element uses the root's default namespace, so names match in
            // both namespaced and namespace-less project files.
            string defaultNameSpace = document.Root.GetDefaultNamespace().NamespaceName;
            XElement projectItemGroup = document.Root;
            bool isSdk = this.IsSdkProject(document);

            List<XElement> packagesReferencesFromDocument = document.Descendants(XName.Get("PackageReference", defaultNameSpace)).ToList();

            // New references join the group of the first existing reference; a new group is
            // created only when the file has none.
            var packageReferencesItemGroup = packagesReferencesFromDocument.FirstOrDefault()?.Parent;

            var newItemGroup = false;

            if (packageReferencesItemGroup == null)
            {
                packageReferencesItemGroup = new XElement(XName.Get("ItemGroup", defaultNameSpace));
                newItemGroup = true;
            }

            foreach (var package in packages)
            {
                // Ids are compared case-sensitively: "Evergine.Common" does not match
                // "evergine.common", so a second reference would be added.
                var currentPackages = packagesReferencesFromDocument.Where(item => item.Attribute("Include").Value == package.Id);
                if (currentPackages.Any())
                {
                    foreach (var currentPackage in currentPackages)
                    {
                        // The version is written back in the same form the reference already uses;
                        // a reference with neither a Version attribute nor a Version child is left
                        // unchanged.
                        if (currentPackage.Attribute("Version") != null)
                        {
                            currentPackage.SetAttributeValue("Version", package.Version);
                        }
                        else
                        {
                            var currentPackageVersion = currentPackage.Elements().FirstOrDefault(x => x.Name.LocalName == "Version");
                            currentPackageVersion?.SetValue(package.Version);
                        }
                    }
                }
                else
                {
                    XElement projectPackageReference = new XElement(XName.Get("PackageReference", defaultNameSpace));
                    projectPackageReference.SetAttributeValue("Include", package.Id);

                    // SDK projects get the compact attribute form; other projects get a child
                    // Version element.
                    if (isSdk)
                    {
                        projectPackageReference.SetAttributeValue("Version", package.Version);
                    }
                    else
                    {
                        XElement projectVersionReference = new XElement(XName.Get("Version", defaultNameSpace));
                        projectVersionReference.SetValue(package.Version);

                        projectPackageReference.Add(projectVersionReference);
                    }

                    packageReferencesItemGroup.Add(projectPackageReference);
                    // Tracking the new element means a repeated id later in packages updates it
                    // instead of adding a duplicate.
                    packagesReferencesFromDocument.Add(projectPackageReference);
                }
            }

            // An empty packages list never adds an empty ItemGroup.
            if (newItemGroup && packageReferencesItemGroup.HasElements)
            {
                projectItemGroup.Add(packageReferencesItemGroup);
            }
        }

        private bool IsSdkProject(XDocument document)
        {
            // The lookup uses no namespace, so a root Project element in a namespace is not
            // treated as SDK-style even if it has an Sdk attribute.
            return document.Elements("Project").FirstOrDefault()?.Attribute("Sdk") != null;
        }
    }
}
