/*
 * Opens the device's email composer with a prefilled report addressed to a fixed support list, so
 * nothing is sent unless the user sends it. Each body has free space for the user's text above a
 * divider, then identifying data: the local timestamp in round-trip "O" format and the signed-in
 * user's id, plus the other user's id and an optional chatroom id for user reports. Errors while
 * composing, including no email support on the device, are swallowed, so the task just completes.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace alvaza.Services
{
    public class ReportingService
    {
        private AuthService authService;
        
        /// <summary>
        /// A new list is built each time this is read.
        /// </summary>
        List<string> sendTo => new List<string>{"reports@support.example"};
        
        public ReportingService(AuthService authService)
        {
            this.authService = authService;
        }
        
        public async Task SubmitGenericReport()
        {
            // DateTime.Now is local time, so the "O" format also writes the local UTC offset.
            var date = DateTime.Now;
            // CurrentUser must not be null; otherwise this throws before ComposeEmail's try block,
            // and the exception reaches the caller.
            var userId = authService.CurrentUser.Uid;
            
            string sendToSubject = "Settings Report";
            string sendToBody =
                $@"
Please include the body of the report here. Please include as many details on your issue that you can.

If you want to send a report based off a user's actions, please send a report from their profile or your message history with them.
This will help us identify who is the problem.





-----------
Please do not modify content below this line. It will be used to fix the issue you are experiencing.
-----------
Date: {date:O}
UserId: {userId}
";
            await ComposeEmail(sendToSubject, sendToBody);
        }

        public async Task SubmitUserReport(string otherUserId, string chatroomId = null)
        {
            var userId = authService.CurrentUser.Uid;
            var date = DateTime.Now;
            // A null or empty chatroomId gives "User Report" and leaves the chatroom line blank;
            // any value gives "User Message Report".
            string sendToSubject = String.IsNullOrEmpty(chatroomId) ? "User Report" : "User Message Report";
            string sendToBody =
                $@"Please include the body of the report here. Please include as many details on your issue that you can.





-----------
Please do not modify content below this line. It will be used to fix the issue you are experiencing.
-----------
Date: {date:O}
User Id: {userId}
Other User Id: {otherUserId}
Chatroom Id (optional): {chatroomId}
";
            await ComposeEmail(sendToSubject, sendToBody);
        }
        
        private async Task ComposeEmail(String subject, String body)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = sendTo
                };
                    
                // Only opens the composer with these fields; the user can still edit or discard
                // the message.
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                // Email is not supported on this device
            }
            catch (Exception)
            {
                // Some other exception occurred
            }
        }
    }
}
