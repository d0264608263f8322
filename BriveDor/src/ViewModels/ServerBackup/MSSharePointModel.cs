using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using SharepointLib;

namespace BriveDor.ViewModels.ServerBackup
{
    /// <summary>
    /// One node of the SharePoint restore trees (web application, site or list) as the views
    /// show it; Tag holds the library's node.
    /// </summary>
    public class MSSharePointModel
    {
        public string Name { get; set; }
        public object Tag { get; set; }
        /// <summary>The icon of the node's kind (the <see cref="SPNodeType"/> value).</summary>
        public int ImageIndex { get; set; }
        public MSSharePointModel Parent { get; set; }
        public ObservableCollection<MSSharePointModel> Children { get; } = new ObservableCollection<MSSharePointModel>();

        /// <summary>The tree of models for the library's nodes.</summary>
        public static ObservableCollection<MSSharePointModel> MSSharePointDataLoad(List<SPNode> nodes)
        {
            return new ObservableCollection<MSSharePointModel>(nodes.Select(n => Load(n, null)));
        }

        /// <summary>The names from the web application down to the node's parent, '/' separated.</summary>
        public static string GetRecursiveParent(MSSharePointModel model)
        {
            return string.Join("/", Ancestors(model.Parent).Select(m => m.Name));
        }

        /// <summary>The node's path from its web application as XML, one Node element per level.</summary>
        public static string GetRecursivePath(MSSharePointModel model)
        {
            return "<Path>" + string.Concat(Ancestors(model).Select(m => "<Node>" + SecurityElement.Escape(m.Name) + "</Node>")) + "</Path>";
        }

        private static MSSharePointModel Load(SPNode node, MSSharePointModel parent)
        {
            MSSharePointModel model = new MSSharePointModel { Name = node.Text, Tag = node, ImageIndex = (int)node.Type, Parent = parent };
            foreach (SPNode child in node.Children)
                model.Children.Add(Load(child, model));
            return model;
        }

        private static IEnumerable<MSSharePointModel> Ancestors(MSSharePointModel model)
        {
            List<MSSharePointModel> chain = new List<MSSharePointModel>();
            for (MSSharePointModel m = model; m != null; m = m.Parent)
                chain.Insert(0, m);
            return chain;
        }
    }
}
