/*
 * Loads and stores the add-in's per-user account and attachment settings under two HKCU registry
 * keys. Each read opens its key with CreateSubKey, so the key is created on first use.
 * readAccountInfo returns three strings, email, account number and password, with "" for any that
 * are absent. readAttachmentsInfo returns four stored integers as strings, and
 * writeAttachmentsInfo parses four strings back into integers, in the same order.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace PDFCourier
{
    class CDIRegistry
    {

        private const string REG_ACCOUNT = @"Software\Cyritra Technologies\Cyritra PDFCourier\Account"; // The base registry key to use

        private const string REG_ATTACH = @"Software\Cyritra Technologies\Cyritra PDFCourier\Attachments";
        
       
        /// <summary>
        /// The read account info.
        /// </summary>
        public List<String> readAccountInfo()
        {
            List<String> temp = new List<string>();
            // CreateSubKey creates the key if it is absent, so regKey is never null, and a first
            // run yields three empty strings.
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(REG_ACCOUNT))
            {
                if (regKey.GetValue("Email") != null)
                {
                    temp.Add((String)regKey.GetValue("Email"));
                }
                 else
                 {
                     temp.Add("");
                 }
                if (regKey.GetValue("AccountNumber") != null)
                {
                    temp.Add((String)regKey.GetValue("AccountNumber"));
                }
                else
                {
                    temp.Add("");
                }
                // The type check means a missing value, or one not stored as binary, gives ""
                // rather than a failed cast.
                if (regKey.GetValue("Password") is byte[])
                {
                    // DPAPI with CurrentUser scope only decrypts data protected by the same
                    // Windows user.
                    temp.Add(Encoding.UTF8.GetString(ProtectedData.Unprotect((byte[])regKey.GetValue("Password"), null, DataProtectionScope.CurrentUser)));
                }
                 else
                 {
                     temp.Add("");
                 }
            }

            return temp;
        }


        public List<String> readAttachmentsInfo()
        {
            List<String> temp = new List<string>();
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(REG_ATTACH))
            {
                // No null checks here, so all four values must already exist, as
                // writeAttachmentsInfo leaves them.
                temp.Add(regKey.GetValue("Tracking").ToString());
                temp.Add(regKey.GetValue("Format").ToString());
                temp.Add(regKey.GetValue("EmbedOriginals").ToString());
                temp.Add(regKey.GetValue("SentBoxforPDFCourier").ToString());
            }

            return temp;
        }



        /// <summary>
        /// The write account info.
        /// </summary>
        /// <param name="info">
        /// The email, account number and password.
        /// </param>
        public void writeAccountInfo(List<String> info)
        {
                // info needs at least three entries, in the order email, account number, password.
                using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(REG_ACCOUNT))
                {
                    regKey.SetValue("Email",info[0]);
                    regKey.SetValue("AccountNumber", info[1]);
                    // The password is kept encrypted for this Windows user (DPAPI), not as plain text.
                    regKey.SetValue("Password", ProtectedData.Protect(Encoding.UTF8.GetBytes(info[2]), null, DataProtectionScope.CurrentUser));
                }
        }


        public void writeAttachmentsInfo(List<String> info)
        {
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(REG_ATTACH))
            {
                // int.Parse throws FormatException on non-numeric text, before any later value is
                // written.
                regKey.SetValue("Tracking", int.Parse(info[0]));
                regKey.SetValue("Format", int.Parse(info[1]));
                regKey.SetValue("EmbedOriginals", int.Parse(info[2]));
                regKey.SetValue("SentBoxforPDFCourier", int.Parse(info[3]));
            }
        }
    }

}
