/*
 * Mutable data holders for a mask and the tools it is made of. A Mask carries an id, a name, a
 * hidden flag and a list of Tool objects. Each Tool carries its own type, subtype, name, id and
 * hidden and inverted flags. Neither class validates or links its values: a mask's hidden flag and
 * its tools' flags are stored independently.
 */
namespace Zalbevan.LightroomPlugin {
    using System.Collections.Generic;

    public class Mask
    {
        private string _id;
        /// <summary>
        /// Not initialized, so Tools stays null until a list is assigned.
        /// </summary>
        private List<Tool> _tools;
        private string _name;
        private bool _hidden;

        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public List<Tool> Tools
        {
            get
            {
                // Returns the stored list itself rather than a copy, so adding or removing tools
                // through it changes this mask.
                return this._tools;
            }
            set
            {
                this._tools = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public bool Hidden
        {
            get
            {
                return _hidden;
            }
            set
            {
                _hidden = value;
            }
        }
    }

    public class Tool {
        private string _type;
        private string _name;
        private string _subtype;
        private string _id;
        /// <summary>
        /// Both flags default to false until set, and nothing in this class acts on them.
        /// </summary>
        private bool _hidden;
        private bool _inverted;

        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string Subtype
        {
            get
            {
                return _subtype;
            }
            set
            {
                _subtype = value;
            }
        }

        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public bool Hidden
        {
            get
            {
                return _hidden;
            }
            set
            {
                _hidden = value;
            }
        }

        public bool Inverted
        {
            get
            {
                return _inverted;
            }
            set
            {
                _inverted = value;
            }
        }
    }
}
