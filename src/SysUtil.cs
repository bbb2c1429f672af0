using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Text.RegularExpressions;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

namespace Tiger.Common
{
    /// <summary>
    /// Holds only static helpers. The private constructor blocks instantiation.
    /// </summary>
    public class SysUtil
    {
        private SysUtil()
        {
        }

        /// <summary>
        /// check if two objects are the same (eitehr same instance, or
        /// equals to each other, return 1 if they are the same reference,
        /// 0 if one of them is null or types don't match, -1 if types match
        /// but they don't point to the same object
        /// </summary> 
        /// <param name="a">object a</param> 
        /// <param name="b">object b</param> 
        /// <returns>1,0 or -1</returns>
        public static int ObjEquals(object a, object b)
        {
            // Both null also counts as the same reference and returns 1.
            if (a == b) return 1;
            if (a == null || b == null) return 0;
            // Requires the exact same runtime type, so a subclass against its base gives 0. Equals
            // is never called, so two distinct but equal objects give -1.
            if (a.GetType().Equals(b.GetType()))
                return -1;
            else
                return 0;
        }

        /// <summary>
        /// returns if the string matches a decimal number format
        /// </summary>
        /// <param name="s">a string to check</param>
        /// <returns>true or false</returns>
        public static bool IsNumeric(string s)
        {
            // Matches "12", " -3." and "+ 4.50", but rejects ".5", "1e3" and group separators. \d
            // also accepts non-ASCII digits. A null s throws ArgumentNullException.
            return Regex.IsMatch(s, @"^\s*[+-]?\s*\d+\.?\d*\s*$");
        }

        /// <summary>
        /// returns if the string matches an integer format
        /// </summary>
        /// <param name="s">a string to check</param>
        /// <returns>true or false</returns>
        public static bool IsInt(string s)
        {
            // Has no range check, so a matching string can still overflow int. A null s throws.
            return Regex.IsMatch(s, @"^\s*[+-]?\s*\d+\s*$");
        }

        /// <summary>
        /// run sql and return result
        /// </summary>
        /// <param name="sql">the string that contains the sql</param>
        /// <param name="sqlParams">paramerers needed by the sql</param>
        /// <returns>result from the sql</returns>
        public static IDataReader RunSql(string sql, IDataParameter[] sqlParams)
        {
            // Opens a new connection on every call. The returned reader owns it and closes it when
            // the reader is closed.
            IDbConnection conn = new SqlConnection(DBClient.strConnection);
            conn.Open();
            IDbCommand cmd = new SqlCommand(sql);
            cmd.Connection = conn;
            // 100 seconds, above the 30-second default.
            cmd.CommandTimeout = 100;
            // sqlParams must not be null. A parameter object cannot sit in two commands'
            // collections at once.
            foreach (IDataParameter param in sqlParams)
                cmd.Parameters.Add(param);
            try
            {
                // Closing the returned reader closes its connection too.
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // Only ExecuteReader failures reach here. No reader exists to own the connection,
                // so it is closed before rethrowing.
                conn.Close();
                throw;
            }
        }

        /// <summary>
        /// create a new array with extended size
        /// </summary>
        /// <typeparam name="T">any type of the elements of the array</typeparam>
        /// <param name="ary">previous array</param>
        /// <param name="ext">the size to extend (> 0) or to shrink (< 0)</param>
        /// <returns>the new array</returns>
        public static T[] ExpandArray<T>(T[] ary, int ext)
        {
            // A null array counts as empty, so ext alone becomes the size.
            int newSize;
            if (ary != null) newSize = ary.Length + ext;
            else newSize = ext;

            // Example: 3 elements with ext -5 gives -2 and throws.
            if (newSize < 0)
                throw new TigerException("Can't shrink array to negative size");
            T[] clone = new T[newSize];
            if (ary != null && ary.Length != 0)
            {
                // Growing copies every element and leaves default(T) at the end. Shrinking keeps
                // the first newSize elements, so 5 elements with ext -2 keep indexes 0 to 2.
                if (ary.Length <= newSize)
                    ary.CopyTo(clone, 0);
                else
                {
                    for (int i = 0; i < newSize; i++)
                        clone[i] = ary[i];
                }
            }
            return clone;
        }

        /// <summary>
        /// add a single element into the end of an array
        /// </summary>
        /// <typeparam name="T">any type of the elements of the array</typeparam>
        /// <param name="ary">previous array</param>
        /// <param name="x">the element to be added, null is allowed</param>
        /// <returns>an extended array</returns>
        public static T[] AddElementToArray<T>(T[] ary, T x)
        {
            // ary may be null. The result then holds only x.
            T[] newarray = ExpandArray(ary, 1);
            newarray[newarray.Length - 1] = x;
            return newarray;
        }

        /// <summary>
        /// add multiple elements into the end of an array
        /// </summary>
        /// <typeparam name="T">any type of the elements of the array</typeparam>
        /// <param name="ary">previous array</param>
        /// <param name="extra">the array that contains the elements to be added, element can be null</param>
        /// <returns>an extended array</returns>
        public static T[] AddElementToArray<T>(T[] ary, T[] extra)
        {
            // extra must not be null. Copying runs from the end backward, so [a,b] plus [c,d]
            // gives [a,b,c,d].
            int extsize = extra.Length;
            T[] newarray = ExpandArray(ary, extsize);
            for (int i = 1; i <= extsize; i++)
                newarray[newarray.Length - i] = extra[extra.Length - i];
            return newarray;
        }

        /// <summary>
        /// remove any element from an array
        /// </summary>
        /// <typeparam name="T">any type of the elements of the array</typeparam>
        /// <param name="ary">previous array</param>
        /// <param name="index">the index of the element to be removed from ary</param>
        /// <returns>an array whose length is one less that orginal array</returns>
        public static T[] RemoveElementAtArray<T>(T[] ary, int index)
        {
            // A null or empty input is returned as is, not copied.
            if (ary == null || ary.Length < 1)
                return ary;
            // index is not checked. Outside 0..Length-1 the loops throw IndexOutOfRangeException.
            T[] newary = new T[ary.Length - 1];
            for (int i = 0; i < index; i++)
                newary[i] = ary[i];
            for (int i = index + 1; i < ary.Length; i++)
                newary[i - 1] = ary[i];
            return newary;
        }

        /// <summary>
        /// create a directory if not exist
        /// </summary>
        /// <param name="dirPath">the directory</param>
        public static DirectoryInfo AcquireDir(string dirPath)
        {
            DirectoryInfo di = new DirectoryInfo(dirPath);
            InsureDirExists(di);
            return di;
        }

        /// <summary>
        /// create a directory if not exist
        /// </summary>
        /// <param name="di">the directory</param>
        public static void InsureDirExists(DirectoryInfo di)
        {
            // Collects missing ancestors up to the first existing one, then creates them from the
            // top down. A null di does nothing.
            Stack<DirectoryInfo> dlist = new Stack<DirectoryInfo>();
            while (di != null && !di.Exists)
            {
                dlist.Push(di);
                di = di.Parent;
            }
            while (dlist.Count > 0)
            {
                di = dlist.Pop();
                di.Create();
            }
        }

        /// <summary>
        /// Insure the directory a given file path
        /// </summary>
        /// <param name="fileName">path to the file</param>
        public static DirectoryInfo AcquireDirOfFile(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);

            InsureDirExists(fi.Directory);
            return fi.Directory;
        }

        /// <summary>
        /// serialize an object
        /// </summary>
        /// <param name="obj">the object to be serialized</param>
        /// <returns>the data of the serialized object</returns>
        public static byte[] SerializeObject(object obj)
        {
            IFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new System.IO.MemoryStream();
            formatter.Serialize(stream, obj);
            // GetBuffer returns the stream's whole internal buffer, so the array can be longer
            // than the serialized data, padded with zeros.
            byte[] fileBytes = stream.GetBuffer();
            stream.Close();
            return fileBytes;
        }

        /// <summary>
        /// deserialize previous serialized object
        /// </summary>
        /// <typeparam name="T">the type of the previous serialized object</typeparam>
        /// <param name="data">the data of the serialized object</param> 
        /// <returns>the deserialized object</returns>
        public static T DeserializeObject<T>(byte[] data) where T : class
        {
            IFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new System.IO.MemoryStream(data);
            // The cast throws InvalidCastException if data holds another type.
            T obj = (T)formatter.Deserialize(stream);
            stream.Close();
            return obj;
        }

        /// <summary>
        /// this is to try to fix a problem of serialization of DataSet
        /// the DateTimeMode data is lost after serializing, så we convert
        /// to Unspcified date mode.
        /// </summary>
        /// <typeparam name="T">any sub-type of DataSet</typeparam>
        /// <param name="data">the DataSet to be converted</param>
        public static void ConvertDataSetDateTime<T>(ref T data) where T:DataSet
        {
            foreach (DataTable table in data.Tables)
            {
                foreach (DataColumn col in table.Columns)
                {
                    // DataColumn allows switching between UnspecifiedLocal and Unspecified even on
                    // a filled table. Other modes are left alone.
                    if (col.DataType == typeof(DateTime) &&
                        col.DateTimeMode == DataSetDateTime.UnspecifiedLocal)
                    {
                        col.DateTimeMode = DataSetDateTime.Unspecified;
                    }
                }
            }
        }

		/// <summary>
		/// serialize a DataSet
		/// </summary>
		/// <param name="ds">the dataset to be serialized</param>
		/// <returns>the data of the serialized dataset</returns>
		public static byte[] SerializeDataSet(DataSet ds)
		{
            // Changes the caller's DataSet in place before serializing.
            ConvertDataSetDateTime(ref ds);
			MemoryStream stream = new System.IO.MemoryStream();
			// Binary remoting format writes rows in binary rather than XML. The setting stays on
			// the caller's DataSet.
			ds.RemotingFormat = SerializationFormat.Binary;
			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Serialize(stream,ds);
			byte[] fileBytes = stream.GetBuffer();
			stream.Close();
			return fileBytes;
		}

        /// <summary>
        /// serialize a DataSet
        /// </summary>
        /// <param name="ds">the dataset to be serialized</param>
        /// <returns>the data of the serialized dataset</returns>
        public static byte[] SerializeDataSetBig(DataSet ds)
        {
            ConvertDataSetDateTime(ref ds);
            MemoryStream stream = new System.IO.MemoryStream();
            ds.RemotingFormat = SerializationFormat.Binary;
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, ds);
            byte[] fileBytes = stream.GetBuffer();
            stream.Close();
            return fileBytes;
        }

		/// <summary>
		/// deserialize previous a serialized DataSet
		/// </summary>
        /// <typeparam name="T">the type of the previous serialized object</typeparam>
		/// <param name="data">the data of the serialized dataset</param>
		/// <returns>the deserialized dataset</returns>
		public static T DeserializeDataSet<T>(byte[] data) where T : DataSet
		{
			BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream stream = new MemoryStream(data);
			T ds =  (T)formatter.Deserialize(stream);
			stream.Close();
			return ds;
		}

        /// <summary>
        /// serialize a DataSet
        /// </summary>
        /// <param name="ds">the dataset to be serialized</param>
        /// <returns>the data of the serialized dataset</returns>
        public static byte[] SerializeDataSet2(DataSet ds)
        {
            ConvertDataSetDateTime(ref ds);
            // Serializes a surrogate rather than the DataSet itself, so only DeserializeDataSet2
            // can read the result.
            CompressDataSet.DataSetSurrogate dss = new CompressDataSet.DataSetSurrogate(ds);
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, dss);
            // ToArray copies exactly the bytes written.
            byte[] fileBytes = stream.ToArray();
            return fileBytes;
        }

        /// <summary>
        /// deserialize previous a serialized DataSet
        /// </summary>
        /// <typeparam name="T">the type of the previous serialized object</typeparam>
        /// <param name="data">the data of the serialized dataset</param>
        /// <returns>the deserialized dataset</returns>
        public static T DeserializeDataSet2<T>(byte[] data) where T: DataSet
        {
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream(data);
            CompressDataSet.DataSetSurrogate dss = (CompressDataSet.DataSetSurrogate)formatter.Deserialize(stream);
            // The cast throws unless ConvertToDataSet returns a T.
            T ds = (T)dss.ConvertToDataSet();
            stream.Close();
            return ds;
        }

        /// <summary>
        /// close a stream safley
        /// </summary>
        /// <param name="sx">stream to be closed</param>
        public static void CloseStream(System.IO.Stream sx)
        {
            // Null is ignored and flush or close errors are swallowed, so this never throws.
            if (sx == null) return;
            try
            {
                // Flushes only writable streams, since Flush may throw on read-only ones.
                if (sx.CanWrite) sx.Flush();
                sx.Close();
            }
            catch (Exception) { }
        }
    }
}
