/*
 * Supports chunked file transfer: saveBolckFile stores each block as its own file under
 * path/fileID, and saveMergeFile joins the block files into one target in list order, then deletes
 * them and their folder. getFileInformation gathers a file's name, length, two-byte type code and
 * MD5 into a FileInformation, and isExist throws an SDKException when a file is missing. Failures
 * are logged through the shared "FileUtils" log4net logger, and most methods return null, "" or
 * false instead of throwing.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Brariza.Cobp.SDK
{
    public class FileUtil
    {

        private static ILog log = LogManager.GetLogger("FileUtils");

        /// <summary>
        /// 检查制定路径是否存在文件
        /// </summary>
        public static void isExist(string path)
        {
            if (!File.Exists(path))
            {
                log.Info("找不到证书文件[" + path + "]");
                // The message is the description of SDK0100003, and the path is logged first.
                throw new SDKException(SDKExceptionEnums.GetEnumDescription(SDKEnum.SDK0100003));
            }
        }

        /// <summary>
        /// 获取文件信息
        /// 文件路径
        /// 文件名
        /// 文件类型
        /// 文件MD5
        /// </summary>
        public static FileInformation getFileInformation(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            // A missing file is logged and returns null instead of throwing, so callers must check
            // for null.
            if (fileInfo != null && fileInfo.Exists)
            {
                string fileName = Path.GetFileName(filePath);
                long fileLength = fileInfo.Length;
                string fileType = getFileType(filePath);
                // getFileMD5 returns "" when the file can't be read, so the FileInformation can
                // carry an empty hash.
                string md5 = getFileMD5(filePath);

                FileInformation fileInformation = new FileInformation(filePath, fileName, fileType, md5,
                     fileLength);

                return fileInformation;
            }
            else
            {
                log.Info("上传文件不存在", new SDKException(SDKEnum.SDK0100050));
                return null;
            }
        }

        /// <summary>
        /// 上传分块文件保存至本地
        /// path 文件存放路径
        /// fileID 文件ID
        /// blockIndex 块序号
        /// </summary>
        public static bool saveBolckFile(string path, string fileID, int blockIndex, byte[] content)
        {
            try
            {
                // The block is written only when path is not an existing file; if path names a
                // file, nothing is written and the method still returns true.
                if (!File.Exists(path))
                {
                    //创建文件夹
                    string folder = Path.Combine(path, fileID);
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    // Each block file is named by its index, such as path/fileID/3, and
                    // File.WriteAllBytes overwrites an existing block of the same index.
                    string filePath = Path.Combine(folder, blockIndex.ToString());

                    File.WriteAllBytes(filePath, content);

                }
            }
            catch (Exception e)
            {
                log.Error("分片文件写入磁盘失败", e);
                // Any IO failure is logged and reported as false instead of thrown.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取源文件类型（前两个字节的十进制值拼接）
        /// </summary>
        private static string getFileType(string filePath)
        {
            FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            BinaryReader r = new BinaryReader(fs);
            // The type code joins the decimal values of the first two bytes: bytes 0x50 and 0x4B
            // give "80" + "75" = "8075". A file shorter than two bytes makes ReadByte throw, so
            // the result is "".
            string fileType = " ";
            try
            {
                fileType = r.ReadByte().ToString();
                fileType += r.ReadByte().ToString();
            }
            catch (Exception e)
            {
                log.Error(e);
                r.Close();
                fs.Close();
                return "";
            }
            r.Close();
            fs.Close();
            return fileType;
        }

        /// <summary>
        /// 获取文件MD5值
        /// </summary>
        /// <param name="file">文件内容</param>
        /// <returns>MD5值</returns>
        public static string getMd5Array(byte[] file)
        {
            MD5 md5 = MD5.Create();

            byte[] md5Array = md5.ComputeHash(file);

            StringBuilder toString = new StringBuilder();

            for (int i = 0; i < md5Array.Length; i++)
            {
                // "x2" writes each byte as two lowercase hex digits, so the 16-byte MD5 becomes 32
                // characters.
                toString.Append(md5Array[i].ToString("x2"));
            }

            return toString.ToString();
        }

        /// <summary>
        /// 文件方式
        /// 获取文件MD5值
        /// </summary>
        public static string getFileMD5(string fileName)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                MD5 md5 = new MD5CryptoServiceProvider();
                // ComputeHash reads the stream to its end, so the whole file is hashed without
                // loading it into memory.
                byte[] hashValue = md5.ComputeHash(fileStream);

                fileStream.Close();

                for (int i = 0; i < hashValue.Length; i++)
                {
                    sb.Append(hashValue[i].ToString("x2"));
                }
            }
            catch (Exception e)
            {
                log.Error("获取文件MD5值失败",e);
                return "";
            }

            return sb.ToString();
        }


        /// <summary>
        /// 将全部子文件合成一个大文件
        /// </summary>
        public static Boolean saveMergeFile(List<String> childPathList, String filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            int b;
            int childNum = childPathList.Count;
            FileStream[] fileStream = new FileStream[childNum];

            using (FileStream openfile = new FileStream(filePath, FileMode.Create))
            {
                for (int i = 0; i < childNum; i++)
                {
                    try
                    {
                        fileStream[i] = new FileStream(childPathList[i], FileMode.Open);
                        // Bytes are copied one at a time in list order, so the order of
                        // childPathList sets the order of the merged content.
                        while ((b = fileStream[i].ReadByte()) != -1)
                        {
                            openfile.WriteByte((byte)b);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        // Returning here closes the target through using and leaves it partly
                        // written; the block files stay, because the deletion loop below is
                        // skipped.
                        return false;
                    }
                    finally
                    {
                        if (fileStream[i] != null)
                        {
                            fileStream[i].Close();
                        }
                    }
                }
            }

            //删除全部分块子文件
            for (int i = 0; i < childNum; i++)
            {
                if (File.Exists(childPathList[i]))
                {
                    File.Delete(childPathList[i]);
                }
            }

            //时间戳文件夹删除；没有分块（空文件）时没有文件夹
            if (childNum > 0)
            {
                // The folder is taken from the first path up to its last "/", so block paths must
                // use forward slashes; with no "/", LastIndexOf gives -1 and Substring throws. The
                // recursive delete removes the whole folder.
                int lastIndex = childPathList[0].LastIndexOf("/");
                String folder = childPathList[0].Substring(0, lastIndex);
                Directory.Delete(folder, true);
            }

            return true;
        }
    }
}
