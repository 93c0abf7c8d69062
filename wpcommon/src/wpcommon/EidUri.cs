/*
 * EidUri pairs an eid with a uri. EidUriCollection is an ArrayList that accepts only EidUri values
 * through Add.
 */
using System;
using System.Collections;
namespace wpcommon
{
    [Serializable]
    public struct EidUri
    {
        public EidUri(string eid, string uri)
        {
            this.eid = eid;
            this.uri = uri;
        }


        public string eid;
        public string uri;
    }


    [Serializable]
    public class EidUriCollection:ArrayList
    {
        public EidUriCollection()
        {
        }

        public new EidUri this[int index] 
        {
            get { 
                return (EidUri)base[index]; 
            }
            set { 
                base[index] = value; 
            }
        }
        /// <summary>
        /// Untyped adds through this override always throw. A call with an EidUri argument binds to
        /// the typed overload below, which boxes and stores the value.
        /// </summary>
        public override int Add(object value) {
            throw new NotSupportedException();
        }
        public int Add(EidUri value) {
            return base.Add(value);
        }


    }

}
