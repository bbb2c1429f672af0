/*
 * Moves files to and from an FTP server through FtpWebRequest, using the base URL and credentials
 * set in the instance's properties. Upload, Download and GetFileList each build a fresh request
 * and copy data in 2048-byte chunks or line by line. Most failures inside the request are not
 * thrown: they return false or null after the exception message is appended to a log file. FtpUrl
 * must be set before any call, and SavePath before Download.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Tiger.Common
{
	public class Ftp
	{
		//ftp地址
		private string ftpUrl;
		//ftp 登陆名
		private string loginName;
		//ftp登陆密码
		private string loginPwd;
		//下载时保存路径
		private string savePath;
		// 是否要保持连接
		private bool keepAlive;

		public string FtpUrl 
		{
			get { return ftpUrl; }
			set { ftpUrl = value; }
		}

		public string LoginName 
		{
			get { return loginName; }
			set { loginName = value; }
		}

		
		public string LoginPwd 
		{
			get { return loginPwd; }
			set { loginPwd = value; }
		}

		public string SavePath 
		{
			get { return savePath; }
			set { savePath = value; }
		}

		public bool KeepAlive 
		{
			get { return keepAlive; }
			set { keepAlive = value; }
		}

		public Ftp()
		{
			// A request closes its control connection after completing unless KeepAlive is set to
			// true before the call. Only the Upload methods pass this setting on to their
			// requests.
			KeepAlive = false;
		}

		/// <summary>
		/// 上传文件
		/// </summary>
		/// <param name="filename">要上传的文件(包括路径)</param>
		/// <returns>成功标识</returns>
		public bool Upload(string filename)
		{
			FileInfo fileInf = new FileInfo(filename);
			string tmpFtpUrl;

			// Ensures exactly one slash before the file name: a base ending in dir becomes dir/,
			// and one ending in dir/ is kept as it is. An empty or null FtpUrl throws here,
			// outside the try, so the exception propagates instead of returning false; a missing
			// local file at OpenRead behaves the same way.
			tmpFtpUrl = (FtpUrl.Substring(FtpUrl.Length -1,1) == "/") ?
				FtpUrl : FtpUrl + "/";

			// Only the file's name, not its local directory, is appended to the URL, so the upload
			// lands in the base directory.
			FtpWebRequest reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(tmpFtpUrl + fileInf.Name));
			reqFTP.Credentials = new NetworkCredential(LoginName,LoginPwd);
			reqFTP.KeepAlive = KeepAlive;
			// A null proxy sends the request directly instead of through the system default proxy.
			reqFTP.Proxy = null;
			reqFTP.Method = "STOR";
			reqFTP.UseBinary = true;
			reqFTP.ContentLength = fileInf.Length;
			int buffLength = 2048;
			byte[] buff = new byte[buffLength];
			int contentLen;

			FileStream fs = fileInf.OpenRead();
			Stream strm = null;

			try
			{
				strm = reqFTP.GetRequestStream();

				contentLen = fs.Read(buff,0,buffLength);
				
				// Read returns 0 only at end of file. Each write sends just the bytes actually
				// read, so a final partial buffer is not padded.
				while(contentLen != 0)
				{
					strm.Write(buff,0,contentLen);
					contentLen = fs.Read(buff,0,buffLength);
				}
				strm.Close();
				fs.Close();
				return true;
			}
			catch(Exception ex)
			{
				// The relative path resolves against the process's current directory.
				// ToShortDateString records only the date, so log entries carry no time of day.
				string path = ".\\log.txt";

				string fileLog = string.Format("RunTime:{0}  Error Msg:{1}\n"
					,DateTime.Now.ToShortDateString(),ex.Message);
				System.IO.File.AppendAllText(path,fileLog);
				return false;
			}
			finally
			{
				// Releases the local file and the request stream on failure as well.
				fs.Close();
				SysUtil.CloseStream(strm);
			}

		}

		/// <summary>
		/// 将流中内容上传到ftp
		/// </summary>
		/// <param name="sr">流</param>
		/// <param name="fileName">要上传的文件名</param>
		/// <returns></returns>
		public bool Upload(Stream sr,string fileName)
		{
			string tmpFtpUrl;

			tmpFtpUrl = (FtpUrl.Substring(FtpUrl.Length -1,1) == "/") ?
				FtpUrl : FtpUrl + "/";

			FtpWebRequest reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(tmpFtpUrl + fileName));
			reqFTP.Credentials = new NetworkCredential(LoginName,LoginPwd);
			reqFTP.KeepAlive = KeepAlive;
			reqFTP.Proxy = null;
			reqFTP.Method = "STOR";
			reqFTP.UseBinary = true;
			// Length requires a seekable stream, and a non-seekable one throws here, outside the
			// try. Copying starts at the stream's current position, so bytes before that position
			// are not sent.
			reqFTP.ContentLength = sr.Length;
			int buffLength = 2048;
			byte[] buff = new byte[buffLength];
			int contentLen;
			Stream strm = null;
			
			try
			{
				strm = reqFTP.GetRequestStream();

				contentLen = sr.Read(buff,0,buffLength);
				
				while(contentLen != 0)
				{
					strm.Write(buff,0,contentLen);
					contentLen = sr.Read(buff,0,buffLength);
				}
				strm.Close();
				return true;
			}
			catch(Exception ex)
			{
				string path = ".\\log.txt";

				string fileLog = string.Format("RunTime:{0}  Error Msg:{1}\n"
					,DateTime.Now.ToShortDateString(),ex.Message);
				System.IO.File.AppendAllText(path,fileLog);
				return false;
			}
			finally
			{
				SysUtil.CloseStream(strm);
			}

		}

		/// <summary>
		/// 从ftp下载文件
		/// </summary>
		/// <param name="fileName">文件名(包括全路径)</param>
		/// <returns></returns>
		public bool Download(string fileName)
		{
			FileStream outStream = null;
			Stream ftpStream = null;
			try
			{
				FtpWebRequest reqFTP;
				string tmpFtpUrl;
				string tmpSavePath;

				tmpFtpUrl = (FtpUrl.Substring(FtpUrl.Length -1,1) == "/") ? FtpUrl : FtpUrl + "/";
				// SavePath is treated as a Windows directory and gets a trailing backslash if it
				// lacks one.
				tmpSavePath = (SavePath.Substring(SavePath.Length -1,1) == "\\") ? SavePath : SavePath + "\\";

				// FileMode.Create creates the local file, or truncates an existing one, before the
				// server is contacted.
				outStream = new FileStream(tmpSavePath + fileName,FileMode.Create);
				reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(tmpFtpUrl + fileName));
				reqFTP.Method = "RETR";
				reqFTP.UseBinary = true;
				reqFTP.Credentials = new NetworkCredential(LoginName,LoginPwd);

				FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();

				ftpStream = response.GetResponseStream();

				int buffLength = 2048;

				byte[] buff = new byte[buffLength];

				int contentLen;

				contentLen = ftpStream.Read(buff,0,buffLength);

				// The copy ends when the response stream returns 0 at end of data.
				while(contentLen > 0)
				{
					outStream.Write(buff,0,contentLen);
					contentLen = ftpStream.Read(buff,0,buffLength);
				}

				ftpStream.Close();
				outStream.Close();
				response.Close();
				return true;
			}
			catch(Exception ex)
			{
				string path = ".\\log.txt";

				string fileLog = string.Format("RunTime:{0}  Error Msg:{1}\n"
					,DateTime.Now.ToShortDateString(),ex.Message);
				System.IO.File.AppendAllText(path,fileLog);
				return false;
			}
			finally
			{
				// Closing the response stream also releases the response's connection.
				SysUtil.CloseStream(outStream);
				SysUtil.CloseStream(ftpStream);
			}
		}
		/// <summary>
		/// 获得文件列表
		/// </summary>
		/// <returns></returns>
		public string[] GetFileList()
		{
			StringBuilder result = new StringBuilder();
			StreamReader reader = null;
			try
			{
				FtpWebRequest reqFTP;
				string tmpFtpUrl;
				tmpFtpUrl = (FtpUrl.Substring(FtpUrl.Length-1,1) == "/") ? FtpUrl : FtpUrl + "/";

				reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(tmpFtpUrl));
				reqFTP.UseBinary = true;
				reqFTP.Credentials = new NetworkCredential(LoginName,LoginPwd);
				// NLST asks the server for bare names, one per line, without sizes or dates.
				reqFTP.Method = "NLST";
				WebResponse response = reqFTP.GetResponse();

				reader = new StreamReader(response.GetResponseStream());
				string line = reader.ReadLine();
				while(line != null)
				{
					result.Append(line);
					result.Append("\n");
					line = reader.ReadLine();
				}
				// Drops the trailing newline so Split yields no empty last entry: "a.txt\nb.txt\n"
				// gives two names. An empty listing gives no names.
				if (result.Length == 0)
					return new string[0];
				result.Remove(result.ToString().LastIndexOf('\n'),1);
				reader.Close();
				response.Close();
				return result.ToString().Split('\n');
			}
			catch(Exception ex)
			{
				string path = ".\\log.txt";

				string fileLog = string.Format("RunTime:{0}  Error Msg:{1}\n"
					,DateTime.Now.ToShortDateString(),ex.Message);
				System.IO.File.AppendAllText(path,fileLog);
				// Failure returns null, while an empty listing returns an empty array, so callers
				// can tell the two apart.
				return null;
			}
			finally
			{
				// Closing the response stream also releases the response's connection.
				if (reader != null)
					SysUtil.CloseStream(reader.BaseStream);
			}
		}
	}	
}
