namespace ZennoLix.Sign.Model
{
    /// <summary>
    /// Notice of a change to one element: ID holds the id given to the constructor, and ChangedType
    /// always returns Element.
    /// </summary>
    internal class PresentationElementChanged : IPresentationDataChanged
    {
        private string _id;
        public string ID
        {
            get
            {
                return _id;
            }

            // The setter is private, so ID is fixed once the constructor assigns it.
            private set
            {
                _id = value;
            }
        }

        public ChangedType ChangedType
        {
            get
            {
                return ChangedType.Element;
            }
        }

        public PresentationElementChanged(string id)
        {
            ID = id;
        }
    }

    /// <summary>
    /// Same shape as the element notice, but ID holds the group value passed in, and ChangedType
    /// always returns Group.
    /// </summary>
    internal class PresentationGroupChanged : IPresentationDataChanged
    {
        private string _id;
        public string ID
        {
            get
            {
                return _id;
            }

            private set
            {
                _id = value;
            }
        }

        public ChangedType ChangedType
        {
            get
            {
                return ChangedType.Group;
            }
        }

        /// <summary>
        /// A null or empty group is stored as given, without a check.
        /// </summary>
        public PresentationGroupChanged(string group)
        {
            ID = group;
        }
    }
}
