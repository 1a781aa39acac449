/*
 * Stores a list of users (ID and name) as a JSON file in the users directory. Loading returns an
 * empty list when the file is missing or can't be read or parsed, and it logs read and parse
 * errors. Saving replaces the whole file and logs any error without throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using LandaRen.Core;
using LandaRen.Core.Utilities;
using LandaRen.Client.PixCert;

namespace LandaRen.Client.PixCert
{
    public class CommunalUser
    {
        public string UserID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        public static string CommunalFilePath
        {
            get { return Path.Combine(Globalvar.UsersDirectory, "communallist.json"); }
        }

        public static List<CommunalUser> LoadUserListFromFile()
        {
            try
            {
                // A missing file is treated as no users rather than as an error.
                if (!File.Exists(CommunalFilePath)) return new List<CommunalUser>();
                string json = File.ReadAllText(CommunalFilePath);
                return JsonConvert.DeserializeObject<List<CommunalUser>>(json);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Unknown, "CommunalUser.LoadUserListFromFile", "File Name: " + CommunalFilePath, ex, TraceEventType.Error);
                return new List<CommunalUser>();
            }
        }

        public static void WriteUserListToFile(List<CommunalUser> userList)
        {
            try
            {
                string filePath = CommunalFilePath;
                // Serialized before the old file is deleted, so a serialization error leaves the
                // existing file in place.
                string json = JsonConvert.SerializeObject(userList);
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                File.WriteAllText(filePath, json);                
            }
            catch (Exception ex)
            {
                // Errors are only logged, so callers can't tell whether the save succeeded.
                Log.LogException(ApplicationEnum.Unknown, "CommunalUser.WrietUserListToFile", "CommunalFilePath: " + CommunalFilePath, ex, TraceEventType.Error);
            }
        }
    }
}
