using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace BriveDor.ViewModels.ServerBackup.BrickExchange
{
    /// <summary>
    /// A node of the Exchange trees: the server, its storage groups or databases, and their
    /// databases or mailboxes. Ticking a node ticks everything below it.
    /// </summary>
    public class ExchangeBrickLevelModel : INotifyPropertyChanged
    {
        private bool isChecked;

        public event PropertyChangedEventHandler PropertyChanged;

        public ExchangeBrickLevelModel(string name, ExchangeBrickLevelModel parent)
        {
            Name = name;
            Parent = parent;
            Children = new ObservableCollection<ExchangeBrickLevelModel>();
        }

        public string Name { get; }
        public ExchangeBrickLevelModel Parent { get; }
        public ObservableCollection<ExchangeBrickLevelModel> Children { get; }

        /// <summary>The path below the server, e.g. "DB1\user1".</summary>
        public string FullPath => Parent == null ? Name : (Parent.Parent == null ? Name : Parent.FullPath + "\\" + Name);

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                foreach (ExchangeBrickLevelModel child in Children)
                    child.IsChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }

        /// <summary>The ticked nodes that have nothing below them.</summary>
        public IEnumerable<ExchangeBrickLevelModel> CheckedLeaves()
        {
            if (Children.Count == 0)
                return isChecked ? new[] { this } : Enumerable.Empty<ExchangeBrickLevelModel>();
            return Children.SelectMany(c => c.CheckedLeaves());
        }

        /// <summary>Every node below this one and itself.</summary>
        public IEnumerable<ExchangeBrickLevelModel> Descendants()
        {
            return new[] { this }.Concat(Children.SelectMany(c => c.Descendants()));
        }

        /// <summary>
        /// 2003/2007 table (FillExchangeviewfor2003): the server holds its '#'-separated storage
        /// groups, each storage group its '#'-separated databases.
        /// </summary>
        public static ObservableCollection<ExchangeBrickLevelModel> Fill2003ExchangeTreeView(string server, Hashtable exchange)
        {
            return FillTree(server, exchange, '#', group => exchange[group] as string);
        }

        /// <summary>
        /// 2010/2013 table (FillMailboxfortree): the server holds its '\b'-separated databases, and
        /// "server\database" the database's '\b'-separated mailboxes.
        /// </summary>
        public static ObservableCollection<ExchangeBrickLevelModel> Fill2010ExchangeTreeView(string server, Hashtable exchange)
        {
            return FillTree(server, exchange, '\b', database => exchange[server + "\\" + database] as string);
        }

        /// <summary>
        /// A backup's table (MSExchangeServer.ReadExchangeBackupIni): the server holds its
        /// '\b'-separated storage groups or databases, a storage group its '\b'-separated databases.
        /// </summary>
        public static ObservableCollection<ExchangeBrickLevelModel> FillBackupTreeView(string server, Hashtable exchange)
        {
            return FillTree(server, exchange, '\b', group => exchange[group] as string);
        }

        private static ObservableCollection<ExchangeBrickLevelModel> FillTree(string server, Hashtable exchange, char separator, Func<string, string> childrenOf)
        {
            ObservableCollection<ExchangeBrickLevelModel> tree = new ObservableCollection<ExchangeBrickLevelModel>();
            if (string.IsNullOrEmpty(server) || exchange == null)
                return tree;
            ExchangeBrickLevelModel root = new ExchangeBrickLevelModel(server, null);
            foreach (string middle in Split(exchange[server] as string, separator))
            {
                ExchangeBrickLevelModel node = new ExchangeBrickLevelModel(middle, root);
                foreach (string leaf in Split(childrenOf(middle), separator))
                    node.Children.Add(new ExchangeBrickLevelModel(leaf, node));
                root.Children.Add(node);
            }
            tree.Add(root);
            return tree;
        }

        private static IEnumerable<string> Split(string value, char separator)
        {
            return (value ?? string.Empty).Split(separator).Select(s => s.Trim()).Where(s => s.Length > 0);
        }
    }
}
