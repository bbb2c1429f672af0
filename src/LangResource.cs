/*
 * Serves localized strings from an in-memory table keyed by resource id, where each entry is a
 * string array indexed by language number minus one. The static constructor fills the language
 * list, the language count and the whole table from the database once. Later lookups read the
 * table and, on a miss, query that one id and add it. CurrentLang is static, so one selection is
 * shared by every caller in the process.
 */
using System;
using System.Collections;
using System.Data;

namespace Tiger.Common
{
    /// <summary>
    /// 资源文件管理
    /// </summary>
    public class LangResource
    {
        #region 私有变量
        static int _currentLang= 1;
        static string[,] _langType;
        static int _langCount;
        static Hashtable _langResource = Hashtable.Synchronized(new Hashtable());
        #endregion

        #region 构造函数
        static LangResource()
        {
            DataSet total = DBClient.GetDBData("aspx_LangType");
            DataTable dt = total.Tables[0];
            int rowCount = dt.Rows.Count;
            _langType = new string[rowCount, 2];

            int i = 0;
            foreach (DataRow dr in dt.Rows)
            {
                _langType[i, 0] = dr["lnflag"].ToString();
                _langType[i, 1] = dr["lndesc"].ToString();
                i++;
            }

            // _langCount sets the size of every per-id array, so each lrlang value must lie
            // between 1 and this count, or the store into t throws.
            _langCount = Convert.ToInt16(DBClient.GetScalar("aspx_LangCount"));
            
            string[] t = new string[_langCount];

            total = DBClient.GetDBData("aspx_LangResource");
            dt = total.Tables[0];
            if (dt.Rows.Count > 0)
            {
                int id = Convert.ToInt16(dt.Rows[0]["lriden"]);

                // Rows must arrive grouped by lriden: the loop closes a group when the next row's
                // id differs or the rows run out. With two languages and rows (5, lang 1, "a"),
                // (5, 2, "b"), (7, 1, "c"), id 5 maps to ["a","b"] and id 7 to ["c",null]. An id
                // that reappears in a later group makes Hashtable.Add throw on the duplicate key.
                for (i = 0; i < dt.Rows.Count; )
                {
                    int langId = Convert.ToInt16(dt.Rows[i]["lrlang"]);
                    t[langId - 1] = dt.Rows[i]["lrmsge"].ToString() ;
                    i++;
                    if (i >= dt.Rows.Count)
                        _langResource.Add(id, t);
                    else
                    {
                        if (id!= Convert.ToInt16(dt.Rows[i]["lriden"])) 
                        {
                            _langResource.Add(id, t);
                            t = new string[_langCount];
                            id = Convert.ToInt16(dt.Rows[i]["lriden"]);
                        }
                    }
                }
            }
        }
        #endregion

        #region 属性
        public static string[,] LangType
        {
            get { return _langType; }
        }

        public static int CurrentLang
        {
            get { return _currentLang; }
            set { _currentLang = value; }
        }
        #endregion     
    
        #region 获取资源文件
        /// <summary>
        /// 获取指定语言下的资源
        /// </summary>
        /// <param name="langId">语言编号，参见LangTable.LangId</param>
        /// <param name="resID">资源编号，参见常量定义</param>
        /// <returns>资源字符串</returns>
        public static string GetString(int langId, int resID)
        {
            // langId is 1-based here, while GetResource takes the 0-based array index.
            return GetResource(langId - 1, resID);
        }

        /// <summary>
        /// 获取当前语言下的资源
        /// <param name="resID">資源編號，參見常量定義</param>
        /// <returns>資源文件</returns>
        public static string GetString(int resID)
        {
            return GetResource(_currentLang - 1, resID);
        }

        public static string[] GetStringArray(int resId)
        {
            return GetResourceArray(resId);
        }
        #endregion

        #region 私有函数

        private static string GetResource(int langId, int resID)
        {
            // "??" comes back when the id has no rows in the database. On a cache hit, a language
            // with no row yields null instead.
            string theString = "??";
            DataTable dt;
            if (_langResource.Contains(resID))
            {
                string[] t = (string[])_langResource[resID];
                theString = t[langId];
            }
            else
            {
                // A miss runs the stored procedure with the id appended as its argument and caches
                // the full array, so the other languages of that id are then served from memory.
                // An id with no rows is not cached and is queried again on every call.
                string strSP = "aspx_LangResource " + resID.ToString();
                dt = DBClient.GetDBData(strSP).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    string[] t = new string[_langCount];
                    foreach (DataRow dr in dt.Rows)
                    {
                        int currentLang = Convert.ToInt16(dr["lrlang"]);
                        t[currentLang - 1] = dr["lrmsge"].ToString();
                        if (langId == currentLang - 1)
                        {
                            theString = dr["lrmsge"].ToString();
                        }
                    }
                    // The shared Hashtable is synchronized, and a concurrent miss for the same id
                    // only sets the same texts again.
                    _langResource[resID] = t;
                }
                return theString;
            }
            return theString;
        }


        private static string[] GetResourceArray(int resID)
        {
            // Callers always get a fresh array of _langCount entries: a copy of the cached one, a
            // newly filled one, or all nulls when the id has no rows.
            string[] t = new string[_langCount];
            DataTable dt;
            if (_langResource.Contains(resID))
            {
                Array.Copy((string[])_langResource[resID], t, _langCount);
                return t;
            }
            else
            {
                string strSP = "aspx_LangResource " + resID.ToString();
                dt = DBClient.GetDBData(strSP).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        int currentLang = Convert.ToInt16(dr["lrlang"]);
                        t[currentLang - 1] =  dr["lrmsge"].ToString();
                    }
                    // The cache keeps its own copy, so changes to the returned array leave it alone.
                    _langResource[resID] = t.Clone();
                }
            }
            return t;
        }
        #endregion


    }
}
