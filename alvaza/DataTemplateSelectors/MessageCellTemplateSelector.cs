using alvaza.Models;
using Xamarin.Forms;

namespace alvaza.DataTemplateSelectors
{
    /// <summary>
    /// Picks the chat bubble for a ChatMessage: SelfCell for the user's own messages, OtherUserCell
    /// for the other person's.
    /// </summary>
    public class MessageCellTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SelfCell { get; set; }

        public DataTemplate OtherUserCell { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return item is ChatMessage message && message.IsSelf ? SelfCell : OtherUserCell;
        }
    }
}
