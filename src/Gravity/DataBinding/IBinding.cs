/*
 * Links a target to a source on Bind, until Unbind.
 */
namespace Gravity.DataBinding
{
    public interface IBinding
    {
        void Bind(object source);
        void Unbind();
    }
}
