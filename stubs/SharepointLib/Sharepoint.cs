// Stands in for the SharePoint server library (SharepointLib.Sharepoint): there is no SharePoint
// farm here. The farm is the folder SHAREPOINT_FARM names: each sub-folder is a web application,
// folders below it are sites and the files in a site are its lists. A backup set folder holds
// spbackup.ini, one "type|path" line per node (path relative to the set, '/' separated), and the
// nodes' content under the same paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SharepointLib
{
    public enum SPNodeType
    {
        WebApplication,
        Site,
        List
    }

    public class SPNode
    {
        public string Text { get; set; }
        public SPNodeType Type { get; set; }
        /// <summary>Path of the node below the farm (or the backup set), '/' separated.</summary>
        public string Path { get; set; }
        public List<SPNode> Children { get; } = new List<SPNode>();
    }

    public class Sharepoint
    {
        private static string Farm
        {
            get { return Environment.GetEnvironmentVariable("SHAREPOINT_FARM") ?? string.Empty; }
        }

        /// <summary>The farm's web applications with their sites and lists.</summary>
        public List<SPNode> GetWebApplications()
        {
            if (Farm.Length == 0 || !Directory.Exists(Farm))
                return new List<SPNode>();
            return Directory.GetDirectories(Farm).OrderBy(d => d).Select(d => Read(d, Path.GetFileName(d), SPNodeType.WebApplication)).ToList();
        }

        /// <summary>The nodes that a backup set's spbackup.ini lists, as a tree.</summary>
        public List<SPNode> ParseBackupData(string iniFile)
        {
            List<SPNode> roots = new List<SPNode>();
            string file = iniFile.Replace('\\', System.IO.Path.DirectorySeparatorChar);
            if (!File.Exists(file))
                return roots;
            Dictionary<string, SPNode> byPath = new Dictionary<string, SPNode>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadAllLines(file).Where(l => l.Contains("|")))
            {
                string[] parts = line.Split(new[] { '|' }, 2);
                string path = parts[1].Trim().Trim('/');
                SPNode node = new SPNode { Text = path.Split('/').Last(), Path = path, Type = (SPNodeType)Enum.Parse(typeof(SPNodeType), parts[0].Trim(), true) };
                byPath[path] = node;
                int cut = path.LastIndexOf('/');
                SPNode parent;
                if (cut > 0 && byPath.TryGetValue(path.Substring(0, cut), out parent))
                    parent.Children.Add(node);
                else
                    roots.Add(node);
            }
            return roots;
        }

        /// <summary>
        /// Puts a backed-up node (and what is below it) back in its place in the farm (the restore
        /// screen passes the backed-up node and the chosen live site); a list lands in the site
        /// named by destination.
        /// </summary>
        public void RestoreSPData(string backupFolder, string destination, string sourceParent, SPNode node, string xmlData)
        {
            string source = Combine(backupFolder.Replace('\\', System.IO.Path.DirectorySeparatorChar), node.Path);
            string target = Combine(Farm, (destination ?? string.Empty).Trim('/', '\\'));
            if (node.Type == SPNodeType.List)
            {
                Directory.CreateDirectory(target);
                File.Copy(source, Combine(target, node.Text), true);
                return;
            }
            Copy(source, Combine(Farm, node.Path));
        }

        private static SPNode Read(string folder, string path, SPNodeType type)
        {
            SPNode node = new SPNode { Text = System.IO.Path.GetFileName(folder), Path = path, Type = type };
            foreach (string site in Directory.GetDirectories(folder).OrderBy(d => d))
                node.Children.Add(Read(site, path + "/" + System.IO.Path.GetFileName(site), SPNodeType.Site));
            foreach (string list in Directory.GetFiles(folder).OrderBy(f => f))
                node.Children.Add(new SPNode { Text = System.IO.Path.GetFileName(list), Path = path + "/" + System.IO.Path.GetFileName(list), Type = SPNodeType.List });
            return node;
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from))
                File.Copy(f, Combine(to, System.IO.Path.GetFileName(f)), true);
            foreach (string d in Directory.GetDirectories(from))
                Copy(d, Combine(to, System.IO.Path.GetFileName(d)));
        }

        private static string Combine(string a, string b)
        {
            return System.IO.Path.Combine(a, b.Replace('/', System.IO.Path.DirectorySeparatorChar));
        }
    }
}
