/*
 * Shared helpers run small parameterised lookups against the NEWPMS entity context and build a
 * CAPTCHA hash. Most lookups go through Query, which opens a fresh context per call, takes the
 * first column of the first row and turns null or DBNull into an empty string. A missing row and a
 * NULL value therefore both yield "". The store methods fill one field of the passed object from
 * the other and return that same instance.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace mainlib
{
    /// <summary>
    ///驗證碼: MIXKEY 與 PUBLICKEY 混合後的 MD5
    ///</summary>
    public class WcfCAPTCHA
    {
        public string PUBLICKEY { get; set; }
        public string MIXKEY { get; set; }
    }

    /// <summary>
    ///共用函式
    ///</summary>
    public class mainfunc
    {
        string Query(string commandText, params object[] parameters)
        {
            using (dblib.NEWPMSEntities pms = new dblib.NEWPMSEntities())
            {
                return ISDBNULLT(pms.ExecuteStoreQuery<string>(commandText, parameters).FirstOrDefault());
            }
        }

        public string ISDBNULLT(object value)
        {
            return (value == null || value == DBNull.Value) ? "" : value.ToString();
        }

        public string GetNewID()
        {
            return Guid.NewGuid().ToString();
        }

        public int CheckUserMenu(string USER_ID, string PROC_NAME)
        {
            // The count comes back through Query as text and is parsed to int; 0 means the user
            // has no SYS_usermenu row for that procedure.
            return Convert.ToInt32(Query("select count(*) from SYS_usermenu where USER_ID = {0} and PROC_NAME = {1}", USER_ID, PROC_NAME));
        }

        public string GetCAPTCHA(WcfCAPTCHA captcha)
        {
            // If either key is missing, the caller gets "" instead of a hash of a single key.
            if (string.IsNullOrEmpty(captcha.PUBLICKEY) || string.IsNullOrEmpty(captcha.MIXKEY))
            {
                return "";
            }
            using (MD5 md5 = MD5.Create())
            {
                // MIXKEY goes before PUBLICKEY and their UTF-8 bytes are hashed; each of the 16
                // hash bytes becomes two lowercase hex digits, giving a 32-character string.
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(captcha.MIXKEY + captcha.PUBLICKEY));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        public dblib.cSYS_PROCDAT GetProcText(string PROC_NAME)
        {
            using (dblib.NEWPMSEntities pms = new dblib.NEWPMSEntities())
            {
                // ifnull turns NULL columns into empty strings, and an empty object is built when
                // no row matches, so the caller never gets null.
                dblib.cSYS_PROCDAT proc = pms.ExecuteStoreQuery<dblib.cSYS_PROCDAT>(
                    "select ifnull(PROC_TEXT, '') PROC_TEXT, ifnull(SYS_GROUP, '') SYS_GROUP from SYS_procdat where PROC_NAME = {0}", PROC_NAME).FirstOrDefault()
                    ?? new dblib.cSYS_PROCDAT() { PROC_TEXT = "", SYS_GROUP = "" };
                // PROC_NAME is not in the select list, so it is filled from the argument.
                proc.PROC_NAME = PROC_NAME;
                return proc;
            }
        }

        public void SYS_MENUUPD2(string USER_ID)
        {
            using (dblib.NEWPMSEntities pms = new dblib.NEWPMSEntities())
            {
                pms.ExecuteStoreCommand("delete from SYS_usermenu where USER_ID = {0}", USER_ID);
            }
        }

        public string GetSYS_USEDLEVEL(string USER_PREM)
        {
            return Query("select LEVEL_NAME from SYS_usedlevel where USER_PREM = {0}", USER_PREM);
        }

        public string GetSYS_YNflag(string YN_FLAG)
        {
            return Query("select YN_TEXT from SYS_YNflag where YN_FLAG = {0}", YN_FLAG);
        }

        public dblib.cPOS_NM_STORE GetPOS_NM_STORE(dblib.cPOS_NM_STORE store)
        {
            store.NM_STORE = Query("select NM_STORE from POS_storedat where NO_STORE = {0}", store.NO_STORE);
            return store;
        }

        public dblib.cPOS_NM_STORE GetPOS_NO_STORE(dblib.cPOS_NM_STORE store)
        {
            store.NO_STORE = Query("select NO_STORE from POS_storedat where NM_STORE = {0}", store.NM_STORE);
            return store;
        }
    }
}
