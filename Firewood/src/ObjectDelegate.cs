/*
 * Defines a generic void callback that receives an ObjectEventArgs<T> argument.
 */
namespace Firewood
{
    public delegate void ObjectDelegate<T>(ObjectEventArgs<T> e);
}
