/*
 * Moves DataTables to and from CSV text. SaveFileCSV asks for a path through a save dialog and
 * delegates to SaveCSV, which writes comma-separated UTF-8 text. SaveCSV quotes fields containing
 * separators, quotes or line breaks, and doubles any inner quotes. OpenCSV reads such files back,
 * using SplitLine to undo that quoting, including fields that span several physical lines. Every
 * value read back is a string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Windows;

namespace BatteryStudio
{
	public class CSVFileHelper
	{
        ///   <summary>  
        /// C#导出csv文件方法
        ///   </summary>  
        ///   <param name="_fileName">文件保存路径</param>  
        ///   <param name="dt">需要保存的数据表</param>  
        public static bool SaveFileCSV(string _fileName, DataTable dt)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = "*.CSV"; //默认文件后缀
            saveFileDialog.AddExtension = true;  //自动在文件名中添加后缀
            saveFileDialog.Filter = "csv files|*.csv"; //文件类型过滤
            saveFileDialog.OverwritePrompt = true; //覆盖提示
            saveFileDialog.CheckPathExists = true; //检查路径是否存在
            // Appends a bracketed timestamp to the suggested name, so suggestions made in
            // different seconds never collide. "yyy" prints the year with at least three digits.
            saveFileDialog.FileName = _fileName + "[" + DateTime.Now.ToString(@"yyy-MM-dd-HHmmss") + "]";

            if (saveFileDialog.ShowDialog() == true)
            {
                // SaveCSV signals success with null and failure with the exception message.
                string strResult = SaveCSV(dt, saveFileDialog.FileName);
                if (strResult == null)
                {
                    MessageBox.Show("Saved Successful!", (string)Application.Current.Resources["CSPrompt"], MessageBoxButton.OK, MessageBoxImage.Information);
                    return true;
                }
                else
                {
                    MessageBox.Show("Saved Failed!", (string)Application.Current.Resources["CSPrompt"], MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
            }
            // Also returned when the user cancels the dialog.
            return false;
           
        }

        /// <summary>  
        /// dataTable导出到CSV文件  
        /// </summary>  
        /// <param name="dt">源DataTable</param>  
        /// <param name="fullPath">保存路径</param>  
        public static string SaveCSV(DataTable dt, string fullPath)
        {
           
            // Errors while creating the directory are not caught here and reach the caller.
            FileInfo fi = new FileInfo(fullPath);
            if (!fi.Directory.Exists)
            {
                fi.Directory.Create();
            }
            FileStream fs;
            try
            {
                // FileMode.Create replaces any existing file's contents.
                fs = new FileStream(fullPath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            using (fs)
            {
                // Encoding.UTF8 writes a byte-order mark. StreamReader detects that mark on
                // reading, so OpenCSV reads these files as UTF-8 despite passing Encoding.Default.
                using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.UTF8))
                {
                    try
                    {
                        //写出列名称
                        string colStr = "";
                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            //列名与数据一样加引号
                            string name = dt.Columns[i].ColumnName.Replace("\"", "\"\"");
                            // Example: the header He said "hi" becomes "He said ""hi""", with
                            // inner quotes doubled and the whole field wrapped in quotes.
                            colStr += name.IndexOfAny(new char[] { ',', '"', '\t', '\r', '\n' }) >= 0 ? string.Format("\"{0}\"", name) : name;
                            if (i < dt.Columns.Count - 1)
                            {
                                colStr += ",";
                            }
                        }
                        sw.WriteLine(colStr);
                        //写出各行数据
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            //循环遍历出该行所有列，进行列拼接(字符串前后加这个：\")
                            string row = "";
                            for (int j = 0; j < dt.Columns.Count; j++)
                            {
                                // A DBNull cell turns into an empty field.
                                string str = dt.Rows[i][j].ToString();
                                str = str.Replace("\"", "\"\"");
                                // Example: 1,5 is written as "1,5" so that its comma is not read
                                // as a separator.
                                if (str.Contains(',') || str.Contains('"') || str.Contains('\t') || str.Contains('\r') || str.Contains('\n'))
                                {
                                    str = string.Format("\"{0}\"", str);
                                }
                                row += str;
                                if (j < dt.Columns.Count - 1)
                                {
                                    row += ",";
                                }
                            }
                            sw.WriteLine(row);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The file may already hold partly written rows when this message is
                        // returned.
                        return ex.Message;
                    }
                    finally
                    {
                        sw.Close();
                        fs.Close();
                    }
                    
                    
                    return null;
                }
            }
        }

		/// <summary>
        /// 从文件获取数据，并转换为DataTable
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public static DataTable OpenCSV(string filePath)
		{
			// Unlike CBMSDataAnalysis.OpenCSV, this reader honours quotes, keeps empty header
			// fields, and does not sort.
			DataTable dt = new DataTable();

            using (FileStream fs = new FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {

                using (StreamReader sr = new StreamReader(fs, System.Text.Encoding.Default))
                {
                    //记录每次读取的一行记录
                    string strLine = "";
                    //记录每行记录中的各字段内容
                    string[] aryLine = null;
                    string[] tableHead = null;
                    //标示列数
                    int columnCount = 0;
                    //标示是否是读取的第一行
                    bool IsFirst = true;
                    //逐行读取CSV中的数据
                    while ((strLine = sr.ReadLine()) != null)
                    {
                        if (IsFirst == true)
                        {
                            // SplitLine may read further lines from sr, and the while loop then
                            // continues after them.
                            tableHead = SplitLine(strLine, sr);
                            IsFirst = false;
                            columnCount = tableHead.Length;
                            //创建列
                            for (int i = 0; i < columnCount; i++)
                            {
                                //重复的列名由DataTable自动命名
                                DataColumn dc = new DataColumn(dt.Columns.Contains(tableHead[i]) ? null : tableHead[i]);
                                dt.Columns.Add(dc);
                            }

                        }
                        else
                        {
                            aryLine = SplitLine(strLine, sr);
                            DataRow dr = dt.NewRow();
                            for (int j = 0; j < columnCount; j++)
                            {
                                // Each data row must have at least as many fields as the header,
                                // or indexing aryLine throws. Extra fields are ignored.
                                dr[j] = aryLine[j];
                            }
                            dt.Rows.Add(dr);
                        }
                    }

                    sr.Close();
                    fs.Close();
                }
            }

            return dt;
		}

        /// <summary>
        /// 按逗号或制表符拆分一行；引号内的分隔符和换行属于字段，""为一个引号
        /// </summary>
        /// <param name="strLine">已读取的一行</param>
        /// <param name="sr">字段含换行时从中读取后续行</param>
        private static string[] SplitLine(string strLine, StreamReader sr)
        {
            // Walks the line one character at a time, with quoted tracking whether the position is
            // inside quotes. Example: 1,"x,""y""" gives the fields 1 and x,"y". A quote in the
            // middle of a field also toggles the state, so ab"c,d"e is the single field abc,de. An
            // empty line yields one empty field.
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; ; i++)
            {
                if (i == strLine.Length)
                {
                    // At the end of a line, the record ends unless a quote is still open. In that
                    // case the next line is read and joined with Environment.NewLine. Reaching end
                    // of file with a quote still open ends the field with what was collected.
                    if (!quoted || (strLine = sr.ReadLine()) == null)
                    {
                        break;
                    }
                    field.Append(Environment.NewLine);
                    // Set to -1 because the loop's i++ brings it back to 0 for the new line.
                    i = -1;
                }
                else if (quoted && strLine[i] == '"' && i + 1 < strLine.Length && strLine[i + 1] == '"')
                {
                    field.Append('"');
                    i++;
                }
                else if (strLine[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && (strLine[i] == ',' || strLine[i] == '\t'))
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                {
                    field.Append(strLine[i]);
                }
            }
            fields.Add(field.ToString());
            return fields.ToArray();
        }
	}
}
