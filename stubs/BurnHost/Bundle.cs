// Stand-in for WiX's Burn engine, used to run the bootstrapper application on a machine without Burn.
// The bundle's packages (read from BootstrapperApplicationData.xml) and the installed state kept on disk.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BurnHost
{
    internal sealed class Package
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public long Size { get; set; }
        public string PayloadId { get; set; }
        public string PayloadName { get; set; }
        public long PayloadSize { get; set; }
        public List<string> Features { get; set; }
    }

    internal static class Bundle
    {
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        /// <summary>Reads the MSI packages, their features and payloads in document order.</summary>
        public static List<Package> LoadPackages(string path)
        {
            var doc = XDocument.Load(path);
            var packages = doc.Root.Elements(Ns + "WixPackageProperties").Select(e => new Package
            {
                Id = (string)e.Attribute("Package"),
                DisplayName = (string)e.Attribute("DisplayName"),
                Size = (long?)e.Attribute("PackageSize") ?? 0,
            }).ToList();
            foreach (var package in packages)
            {
                package.Features = doc.Root.Elements(Ns + "WixPackageFeatureInfo")
                    .Where(e => (string)e.Attribute("Package") == package.Id)
                    .Select(e => (string)e.Attribute("Feature")).ToList();
                var payload = doc.Root.Elements(Ns + "WixPayloadProperties")
                    .FirstOrDefault(e => (string)e.Attribute("Package") == package.Id);
                package.PayloadId = (string)payload?.Attribute("Payload") ?? package.Id;
                package.PayloadName = (string)payload?.Attribute("Name") ?? package.Id + ".msi";
                package.PayloadSize = (long?)payload?.Attribute("Size") ?? package.Size;
            }
            return packages;
        }

        /// <summary>Present packages mapped to their local features; empty when nothing is installed.</summary>
        public static Dictionary<string, HashSet<string>> LoadState(string path)
        {
            var state = new Dictionary<string, HashSet<string>>();
            // Installed state comes only from this state.xml file. Real Burn detects packages on
            // the machine through Windows Installer, so a bundle that was really installed shows
            // as absent here.
            if (File.Exists(path))
            {
                foreach (var package in XDocument.Load(path).Root.Elements("Package"))
                {
                    state[(string)package.Attribute("Id")] = new HashSet<string>(
                        package.Elements("Feature").Select(f => (string)f.Attribute("Id")));
                }
            }
            return state;
        }

        /// <summary>Writes the state; with nothing installed the bundle's cache folder is removed.</summary>
        public static void SaveState(string path, Dictionary<string, HashSet<string>> state)
        {
            string folder = Path.GetDirectoryName(path);
            if (state.Count == 0)
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                return;
            }
            Directory.CreateDirectory(folder);
            var root = new XElement("BundleState", state.Select(p => new XElement("Package",
                new XAttribute("Id", p.Key), p.Value.Select(f => new XElement("Feature", new XAttribute("Id", f))))));
            root.Save(path);
        }
    }
}
