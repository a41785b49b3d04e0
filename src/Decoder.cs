/*
 * Pairs an identifier and a display name with a Symbol.API object; ToString returns the name, so
 * list controls show it.
 */
using System.Text;
using Symbol;

namespace Alnotor.BS {
    public class Decoder {
        private string _id;
        public string Id {
            get { return _id; }
            set { _id = value; }
        }
        private string _name;
        public string Name {
            get { return _name; }
            set { _name = value; }
        }
        private Symbol.API _api;
        public Symbol.API API{
			get{ return _api;}
			set{ _api = value;}
	    }

        public override string ToString()
        {
            return Name;
        }
    }
}
