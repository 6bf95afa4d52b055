/*
 * Declares a one-method task contract whose Run returns a boolean outcome.
 */
namespace SelvaZo
{
    public interface IObreZoTask
    {
        bool Run();
    }
}
