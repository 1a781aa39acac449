/*
 * Wraps UserDataAccess for account tasks: login auditing and failed-login counts, id lookups,
 * password changes and checks, user names, and emailed password resets. Static methods take a
 * connection string and sanitize it before use. Instance methods use the AldavoDb of the Server
 * given to the constructor. SendEmail is the only method that spans two databases: it reads status
 * and email from the Aldavo connection and writes the new password to the WeldeRio one.
 */
using System.Configuration;
using System.Data;
using System.Net.Mail;
using LandaRen.Core;
using LandaRen.Core.Utilities;
using LandaRen.Core.Servers;

using Trace.Common.Users.Models;
using Trace.Common.Users.DataAccess;
using Trace.Common.Email;


namespace Trace.Common.Users
{
    [System.Serializable()]
    public class User
    {
        public User(Server server)
        {
            CurrentServer = server;
        }

        protected Server CurrentServer { get; }

        public string UserID { get; set; }

        public static void AuditLoginAttempt(LoginAuditAttempt attempt, string connectionString)
        {
            var db = new UserDataAccess(connectionString.SanitizeConnectionString());
            db.AuditLoginAttempt(attempt);
        }

        public static int GetFailedLoginCountFromLast15Min(string ipAddress, string connectionString)
        {
            var db = new UserDataAccess(connectionString.SanitizeConnectionString());
            return db.GetFailedLoginCountFromLast15Min(ipAddress);
        }

        public static string UserIdFromEmail(string connectionString, string userId)
        {
            var db = new UserDataAccess(connectionString.SanitizeConnectionString());
            return db.GetUserRhaFromEmail(userId);
        }

        /// <summary>
        /// Resolves an identifier through GetUserRhaFromIdentifier.
        /// Authentication.GetAuthenticationModes treats a null result from here as an unknown user.
        /// </summary>
        public static string UserIdFromUserIdentifier(string connectionString, string userIdentifier)
        {
            var db = new UserDataAccess(connectionString.SanitizeConnectionString());
            return db.GetUserRhaFromIdentifier(userIdentifier);
        } 

        public DataTable GetAllHospitalUsers()
        {
            var db = new UserDataAccess(CurrentServer.AldavoDb);
            return db.GetAllHospitalUsers();
        }

        public static string GetUserFromDomain(string connectionString, string domainName)
        {
            var db = new UserDataAccess(connectionString.SanitizeConnectionString());
            return db.GetUserFromDomain(domainName);
        }

        public static bool IsEmailAddressPresent(string connectionString, string userId)
        {
            var db = new UserDataAccess(connectionString.SanitizeConnectionString());
            return db.IsEmailAddressPresent(userId);
        }

        /// <summary>
        /// Takes the WeldeRio connection string, the same database to which SendEmail writes reset
        /// passwords.
        /// </summary>
        public static bool ChangePassword(string userId, string oldPassword, string newPassword, string weldeRioConnectionString)
        {
            var db = new UserDataAccess(weldeRioConnectionString.SanitizeConnectionString());
            return db.ChangePassword(userId, oldPassword, newPassword);
        }

        public static bool ValidateTraceUserForPasswordChange(string connectionString, string userId, string password)
        {
            var db = new UserDataAccess(connectionString.SanitizeConnectionString());
            return db.LoginCredentialsCorrect(userId, password);
        }

        public static bool ComparePassword(string userId, string password, string weldeRioConnectionString)
        {
            var db = new UserDataAccess(weldeRioConnectionString.SanitizeConnectionString());
            return db.ComparePassword(userId, password);
        }

        /// <summary>
        /// Resets a user's password and emails it. Terminated users are left untouched. Other users
        /// are set Active unless they are Obscured, whose status is kept. The status change happens
        /// before the email and password steps, so it persists even if those fail.
        /// </summary>
        public static void SendEmail(string connectionStringAldavo, string connectionStringWeldeRio, string userId, bool useSimpleEmail = true, string emailServer = null)
        {
            var connString = connectionStringAldavo.SanitizeConnectionString();

            var db = new UserDataAccess(connString);


            var curStatus = db.GetUserStatus(userId);
            if (curStatus == UserStatus.Terminated) return;

            if (curStatus != UserStatus.Obscured)
            {
                db.SetUserStatus(userId, UserStatus.Active);
            }

            // These settings give a 15 to 30 character password with no symbols, allowing repeated
            // and consecutive characters.
            var generator = new PasswordGenerator()
            {
                Maximum = 30,
                Minimum = 15,
                ConsecutiveCharacters = true,
                ExcludeSymbols = true,
                RepeatCharacters = true
            };

            var newPassword = generator.Generate();
            var email = db.GetEmailAddress(userId);

            // MailAddress throws on a null, empty or malformed address, including a missing
            // from-address setting. That aborts the reset before any email is sent or password
            // stored.
            var toAddress = new MailAddress(email);
            var fromAddress = new MailAddress(ConfigurationManager.AppSettings["EMAIL_PASSWORD_RESET_FROM_ADDR"]);
            const string subject = "Trace Password Reset";
            var content =
                    "You have requested a reset of your Trace password. The new password is below. You will\r\n" +
                    "be required to change your password the next time you login.\r\n\r\n" +
                    "New Password: " + newPassword;

            // By default the message is queued through the Aldavo connection. Otherwise an Email
            // client is built with emailServer and a flag for whether it is non-blank, and the
            // message is sent synchronously.
            if (useSimpleEmail)
            {
                Email.Email.QueueSimpleEmail(connString, subject, content, new System.Collections.Generic.List<string>() { toAddress.ToString() }, false, fromAddress.ToString());
            }
            else
            {
                var emailClient = new Trace.Common.Email.Email(emailServer, !string.IsNullOrWhiteSpace(emailServer));
                
                emailClient.AddRecipient(toAddress);
                emailClient.SetSender(fromAddress);

                var mailMessage = emailClient.GetMailMessage(content, subject, false);
                emailClient.SendSync(mailMessage);
            }

            // The password is stored only after the email step returns, so if sending or queuing
            // throws, the old password stays in place.
            var weldeRioDb = new UserDataAccess(connectionStringWeldeRio.SanitizeConnectionString());
            weldeRioDb.SetUserPassword(userId, newPassword);
        }

        /// <summary>
        /// Sends a fixed test message to the given address through Email.SendAmazonEmail, with no
        /// database access.
        /// </summary>
        public static void AmazonSESTestEmail(string toAddress)
        {
            const string subject = "Trace Amazon SES Test";
            const string content = "This is a test of the Amazon SES code";

            Email.Email.SendAmazonEmail(toAddress, "automated_message@notifications.example", subject, content, false);
        }

        public static string GetUserName(string userId, string connectionString)
        {
            var db = new UserDataAccess(connectionString);
            return db.GetUserName(userId);
        }

        /// <summary>
        /// Instance form of the static GetUserName; it uses the constructor's server AldavoDb
        /// instead of a supplied connection string.
        /// </summary>
        public string GetUserName(string userId)
        {
            var db = new UserDataAccess(CurrentServer.AldavoDb);
            return db.GetUserName(userId);
        }
    }
}
