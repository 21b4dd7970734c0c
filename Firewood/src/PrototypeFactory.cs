/*
 * Keeps named prototype objects and hands out clones of them, so callers get a fresh copy while
 * the registered instance stays in the registry. How deep each copy goes depends on that type's
 * Clone.
 */
using System;
using System.Collections.Generic;

namespace Firewood
{
    public class PrototypeFactory<U> where U : class, ICloneable
    {
        protected Dictionary<string, U> prototypeRegistry = new Dictionary<string, U>();

        public IEnumerable<string> PrototypeNames
        {
            get { return prototypeRegistry.Keys; }
        }

        public IEnumerable<U> Prototypes
        {
            get { return prototypeRegistry.Values; }
        }
        
        public void Register(string name, U prototype)
        {
            // Dictionary.Add throws on a name already registered, so a prototype is never
            // overwritten.
            prototypeRegistry.Add(name, prototype);
        }

        public bool IsRegistered(string name)
        {
            return prototypeRegistry.ContainsKey(name);
        }
        
        public U Create(string name)
        {
            // An unknown name raises an ArgumentException carrying the name and type, not the
            // dictionary's KeyNotFoundException.
            if (!prototypeRegistry.ContainsKey(name))
            {
                throw new ArgumentException(
                    string.Format("Prototype Does not exist: Name {0} of type {1}", name, typeof(U))
                );
            }
            return (U)prototypeRegistry[name].Clone();
        }
    }
}
