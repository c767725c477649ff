/*
 * Pairs a menu entry's display title with the item kind it selects.
 */
namespace CQDelivery.Models
{
    public enum MenuItemType
    {
        OffLoad,
        Logout
    }

    public class MenuModel
    {
        public MenuItemType Id { get; set; }
        public string Title { get; set; }
    }


}
