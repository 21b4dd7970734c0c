using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Firewood
{
    public abstract class BaseTemplate
    {
        public string Key { get; set; }
        public string BasedOn { get; set; }
        public bool IsAbstract { get; set; }
     
        
        /// <summary>
        /// The base version returns the incoming template, so without an override mixing just
        /// yields the last template added.
        /// </summary>
        protected virtual BaseTemplate Add(BaseTemplate template)
        {
            //SHOULD BE OVERRIDED
            return template;
        }

        /// <summary>
        /// The base version returns this unchanged, so without an override a pure template keeps
        /// every inherited value.
        /// </summary>
        protected virtual BaseTemplate Remove(BaseTemplate baseTemplate)
        {
            //SHOULD BE OVERRIDED
            return this;
        }


        /*IMPORTANT! REMEMBER TO OVERRIDE THIS METHOD IN CHILD CLASSES WITH SELF TYPE!
         * copy protected member fields, we should be able to call this method to produce
         * a child mixed template without mess.
         * 
         * These two methods could be implemented better by making recursive functions
         * but I feel like that it would make it harder to understand
         */
        public U GetMixedTemplate<U>(List<U> templates) where U : BaseTemplate, new()
        {
            // The mixed result starts empty and takes this Key, not the Key of any parent.
            var mixedTemplate = new U();
            mixedTemplate.Key = this.Key;
            //get the template stack
            List<U> templateStack = this.GetTemplateStack(templates);
            //reverse the list so that top of the parent template becomes new "this",
            //and slowly add the contents of its parents ultimately to the original "this"
            //this algorithm is not recursive because its easier to read this way,
            //otherwise we have to somehow findout which part of the recursion comes first
            templateStack.Reverse();
            //add this to the template stack (at the end)
            templateStack.Add((U)this);
            //loop through and add each into our mixedTemplate
            foreach (var templ in templateStack)
            {
                // Templates are folded oldest ancestor first and this last, so each override sees
                // its parents already applied.
                mixedTemplate = (U)mixedTemplate.Add(templ);
            }
            //return the humble mixed template
            return mixedTemplate;
        }
        /// <summary>
        /// Clone must return a U, and this must appear in templates exactly once or Single throws.
        /// </summary>
        public U GetPureTemplate<U>(List<U> templates) where U : BaseTemplate, ICloneable, new()
        {
            //create a clone of ourself, which will act as a builder for our pure templates
            var builder = (U)((U)this).Clone();

            //we need to make sure the builder have got the correct BasedOn field,
            //because in a pure template, the BasedOn field should be null
            U us = templates.Single(t => Key == t.Key);
            // This also overwrites BasedOn on this instance, not only on the builder, with the
            // value stored in the list.
            BasedOn = us.BasedOn;
            builder.BasedOn = this.BasedOn;


            //get the BasedOn stack
            var templStack = this.GetTemplateStack(templates);

            //remove each template from the template stack (which basicall contains all the parent templates)
            foreach (var templ in templStack)
            {
                // Parents are removed nearest first, from the immediate parent up to the root.
                builder = (U)builder.Remove(templ);
            }
            //return the pure template
            return builder;
        }

        /// <summary>
        /// Returns ancestors nearest first; a missing or duplicated key makes Single throw, and a
        /// BasedOn cycle never ends.
        /// </summary>
        private List<U> GetTemplateStack<U>(List<U> templates) where U : BaseTemplate, new()
        {
            //this is the template stack we are going to return
            var templStack = new List<U>();

            //use a whole block here, so that "template" variable gets removed after this
            //block (because it will be of the generic type U, and we need another variable for the iterating)
            {
                //used for iterating the templStack, each iteraction will be one level above in the template stack
                BaseTemplate template = this;

                // A null or empty BasedOn marks the root of the chain.
                while (!string.IsNullOrEmpty(template.BasedOn))
                {
                    template = templates.Single(t => t.Key == template.BasedOn);
                    templStack.Add((U)template);
                }
            }
            //return the stack 
            return templStack;
        }

    }
}
