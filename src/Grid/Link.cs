namespace Grid
{
    /// <summary>
    /// A link between two objects of an address space, seen by both generations (ILinkBase and
    /// ILink). The address space makes and removes it and keeps it on both ends.
    /// </summary>
    public class Link : ILinkBase, ILink
    {
        private bool _deleted;

        internal Link(Object from, Object to, Relation relation, bool forOpc)
        {
            From = from;
            To = to;
            Relation = relation;
            ForOPC = forOpc;
        }

        /// <summary>The id the storage gave the link; 0 while it has none.</summary>
        public int Id { get; set; }
        public Object From { get; }
        public Object To { get; }
        public Relation Relation { get; set; }
        public bool ForOPC { get; }

        IObjectBase ILinkBase.From => From;
        IObjectBase ILinkBase.To => To;
        IObject ILink.From => From;
        IObject ILink.To => To;

        public bool IsDeleted()
        {
            return _deleted;
        }

        /// <summary>A new link, kept on both ends.</summary>
        internal static Link Attach(Object from, Object to, Relation relation, bool forOpc)
        {
            var link = new Link(from, to, relation, forOpc);
            from.AddLink(link);
            to.AddIncomingLink(link);
            return link;
        }

        /// <summary>Marks the link deleted and takes it off both ends.</summary>
        internal void Detach()
        {
            _deleted = true;
            From.RemoveLink(this);
            To.RemoveIncomingLink(this);
        }

        public override string ToString()
        {
            return From.Name + " -" + Relation + "-> " + To.Name;
        }
    }
}
