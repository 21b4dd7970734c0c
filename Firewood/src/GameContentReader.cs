using Microsoft.Xna.Framework.Content;

namespace Firewood
{
    /// <summary>
    /// Handles reading the modified content documents.
    /// </summary>
    public class GameContentReader : ContentTypeReader<string>
    {
        /// <summary>
        /// Reads the content entry as a plain string object.
        /// </summary>
        protected override string Read(ContentReader input, string existingInstance)
        {
            return input.ReadObject<string>();
        }
    }
}
