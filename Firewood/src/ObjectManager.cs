namespace Firewood
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;

    public class ObjectEventArgs<T> : EventArgs
    {
        public ObjectEventArgs(T obj)
        {
            Object = obj;
        }

        public T Object { get; private set; }
    }

    /// <summary>
    /// Generic Object manager class written for Entites
    /// </summary>
    public class ObjectManager<T> where T : class
    {
        private LinkedList<T> objects = new LinkedList<T>();
        private List<T> toAdd = new List<T>();
        private List<T> toRemove = new List<T>();

        public LinkedList<T> Objects { get { return objects; } set { objects = value; } }

        #region delegates
        public event ObjectDelegate<T> ObjectAdded;
        public event ObjectDelegate<T> ObjectRemoved;
        #endregion

        /// <summary>
        /// Adds an Object to the manager
        /// </summary>
        /// <param name="obj">Object to be added</param>
        public void Add(T obj)
        {
            toAdd.Add(obj);

            if (ObjectAdded != null)
                ObjectAdded(new ObjectEventArgs<T>(obj));
        }

        /// <summary>
        /// Removes an Object from the manager
        /// </summary>
        /// <param name="obj">Object to be removed</param>
        public void Remove(T obj)
        {
            toRemove.Add(obj);

            if (ObjectRemoved != null)
                ObjectRemoved(new ObjectEventArgs<T>(obj));
        }

        /// <summary>
        /// Adds and removes pending objects from the manager 
        /// </summary>
        public void ManageObjects()
        {
            // Adds are applied before removes, so an object added and removed in the same frame
            // ends up absent.
            foreach (T obj in toAdd)
                objects.AddLast(obj);
            toAdd.Clear();

            foreach (T obj in toRemove)
                objects.Remove(obj);
            toRemove.Clear();
        }
    }
}
