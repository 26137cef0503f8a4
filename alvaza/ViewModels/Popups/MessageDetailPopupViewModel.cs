/*
 * Drives the action buttons of a popup about another user in a given chat room. The view passes a
 * string to ButtonCommand and HandleButton routes it. "profile" closes the popup and opens that
 * user's profile page, "report" submits a report through ReportingService, and "block" asks for
 * confirmation before blocking through MessageService behind a loading popup. A string that
 * matches no branch does nothing.
 */
using System.Threading.Tasks;
using FreshMvvm;
using alvaza.Models;
using alvaza.Models.Requests;
using alvaza.PageModels;
using alvaza.Services;
using alvaza.Views.Popups;
using ReactiveUI;
using Rg.Plugins.Popup.Services;

namespace alvaza.ViewModels.Popups
{
    public class MessageDetailPopupViewModel
    {
        public ReactiveCommand<string, System.Reactive.Unit> ButtonCommand { get; private set; }

        private IPageModelCoreMethods CoreMethods;

        private UserSmall OtherUser;

        private string roomId;

        private readonly MessageService MessageService;

        public MessageDetailPopupViewModel(IPageModelCoreMethods coreMethods, UserSmall otherUser, string roomId)
        {
            this.roomId = roomId;
            CoreMethods = coreMethods;
            OtherUser = otherUser;

            // Resolved from the FreshMvvm container once per popup and used only by BlockUser.
            MessageService = FreshIOC.Container.Resolve<MessageService>();

            ButtonCommand = ReactiveCommand.CreateFromTask<string>(x => HandleButton(x));
        }

        private async Task HandleButton(string type)
        {
            if (type == "profile")
            {
                // The popup is closed before navigating, so the profile page is not left behind
                // it.
                await PopupNavigation.Instance.PopAsync();
                await CoreMethods.PushPageModel<OtherProfilePageModel>(OtherUser);
            }
            else if (type == "mute")
            {
                await CoreMethods.DisplayAlert("error", "mute is yet to be implemented", "ok");
            }
            else if (type == "report")
            {
                await FreshIOC.Container.Resolve<ReportingService>().SubmitUserReport(OtherUser.UserId, roomId);
            }
            else if (type == "block")
            {
                await BlockUser();
            }
        }

        private async Task BlockUser()
        {
            // Declining the confirmation returns before any popup or request is made, leaving
            // nothing to undo.
            if (!await CoreMethods.DisplayAlert("Are you sure that you want to block " + OtherUser.FirstName + "?", null, "Yes", "No"))
            {
                return;
            }

            await PopupNavigation.Instance.PushAsync(new LoadingPopup("Blocking " + OtherUser.FirstName));
            var result = await MessageService.BlockUser(new BlockUserRequest
            {
                OtherUserId = OtherUser.UserId,
                RoomId = roomId
            });
            // This pops the loading popup whether or not the block succeeded.
            await PopupNavigation.Instance.PopAsync();

            if (result.IsSuccessful)
            {
                await CoreMethods.DisplayAlert("Success", "You have blocked " + OtherUser.FirstName, "Ok");
                // On success this pop closes the detail popup itself, and PopPageModel then leaves
                // the page beneath it.
                await PopupNavigation.Instance.PopAsync();
                await CoreMethods.PopPageModel();
            }
            else
            {
                await CoreMethods.DisplayAlert("Error", result.ErrorMessage, "Ok");
            }
        }
    }
}
