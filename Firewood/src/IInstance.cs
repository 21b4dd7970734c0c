using System;
using Microsoft.Xna.Framework.Content;

namespace Firewood
{
    public interface IInstance
    {
        GuidClass Id { get; }
    }

    /// <summary>
    /// T is both a template and cloneable, so a stored template can be copied before being turned
    /// into an object.
    /// </summary>
    public interface ITemplated<U, T> where T : BaseTemplate, ICloneable
    {
        T ToTemplate(String key);
        U FromTemplate(ContentManager content, T template);

        // Important for Objects used repeatedly on a map. Provides a way to access the template.
        String Key { get; }
    }
}
