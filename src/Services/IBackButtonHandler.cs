/*
 * Lets a component decide how a hardware back press is handled.
 */
namespace CQDelivery.Services
{
    public interface IBackButtonHandler
    {
        bool HandleBackButton();
    }
}
