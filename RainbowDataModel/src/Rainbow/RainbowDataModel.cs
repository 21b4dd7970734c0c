/*
 * Declares an empty RainbowDataModel class with no members in namespace Rainbow.
 */
using Firewood;

namespace Rainbow
{
    public class RainbowDataModel
    {

    }
}
