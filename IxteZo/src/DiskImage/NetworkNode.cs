/*
 * A network tree node with a name and at most one child. Nodes chain into a single path downward,
 * with no parent link and no siblings.
 */
namespace IxteZo.DiskImage
{
    public class NetworkNode
    {
        private string name;
        private NetworkNode networkNodeChild;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public NetworkNode NetworkNodeChild
        {
            get
            {
                return networkNodeChild;
            }
            set
            {
                networkNodeChild = value;
            }
        }
    }
}
