/*
 * Converts between DataSet contents and binary .xls workbooks through NPOI's HSSF classes. Export
 * builds the whole workbook in memory, one sheet per table with no header row, and only then
 * replaces the target file. Import reads the first sheet back into a table of string columns named
 * by index. Both methods catch every exception and log it through TestHelper.WriteLog instead of
 * throwing: Export then returns false, and Import returns whatever rows it gathered before the
 * error.
 */
using System;
using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using LanraBex.Helper;

namespace LanraBex.Windows.Helper
{
    /// <summary>
    /// Excel导入导出
    /// </summary>
    public static class ExcelHepler
    {
        /// <summary>
        /// 数据表(DataTable)导出到Excel
        /// </summary>
        /// <param name="dataSet">待写入数据</param>
        /// <param name="fileName">导出的Excel路径</param>
        /// <returns>返回是否成功,true:成功,false:失败</returns>
        public static bool Export(this DataSet dataSet, string fileName)
        {
            var result = false; // 声明结果变量
            // A null data set or an empty path skips all work, so the method returns false without
            // logging anything.
            if (dataSet != null && !string.IsNullOrEmpty(fileName))
            {
                // 非空判断
                try
                {
                    // 创建Excel文档对象
                    HSSFWorkbook book = new HSSFWorkbook();
                    if (dataSet.Tables.Count > 0)
                    {
                        // 创建工作簿
                        ISheet sheet;
                        IRow dataRow;
                        ICell newCell;
                        int colCount;
                        // Each table becomes its own sheet with a default name, in the order of
                        // dataSet.Tables; column names are not written, so data starts on sheet
                        // row 0.
                        foreach (DataTable dt in dataSet.Tables)
                        {
                            // 读取数据表中列的总数
                            colCount = dt.Columns.Count;

                            // 创建Excel表,并将生成的所有行保存到该Excel表中
                            sheet = book.CreateSheet();
                            DataRowCollection rows = dt.Rows;
                            for (int rowsCount = 0; rowsCount < rows.Count; rowsCount++)
                            {
                                //  创建Excel行
                                dataRow = sheet.CreateRow(rowsCount);
                                // Cell index equals column index, so each sheet row mirrors the
                                // table row's column positions.
                                for (int colCounter = 0; colCounter < colCount; colCounter++)
                                {
                                    object obj = rows[rowsCount][colCounter];
                                    if (!Convert.IsDBNull(obj) || obj != null)
                                    {
                                        // 创建Excel单元格                                        
                                        newCell = dataRow.CreateCell(colCounter);
                                        switch (Type.GetTypeCode(obj.GetType()))
                                        {
                                            // These cases set no value, so the cell created above
                                            // stays blank.
                                            case TypeCode.Empty:
                                            case TypeCode.DBNull:
                                                break;
                                            case TypeCode.Boolean:
                                                newCell.SetCellValue(Convert.ToBoolean(obj));
                                                break;
                                            case TypeCode.Char:
                                            case TypeCode.SByte:
                                            case TypeCode.Byte:
                                            case TypeCode.Int16:
                                            case TypeCode.UInt16:
                                            case TypeCode.Int32:
                                            case TypeCode.UInt32:
                                            case TypeCode.Int64:
                                            case TypeCode.UInt64:
                                            case TypeCode.Single:
                                            case TypeCode.Double:
                                            case TypeCode.Decimal:
                                                // Numeric values are stored as double, so wide
                                                // values can round: the long 9007199254740993 is
                                                // stored as 9007199254740992.
                                                newCell.SetCellValue(Convert.ToDouble(obj));
                                                break;
                                            // NPOI stores the date as a serial number, and no date
                                            // format is applied here, so Excel shows it as a plain
                                            // number.
                                            case TypeCode.DateTime:
                                                newCell.SetCellValue(Convert.ToDateTime(obj));
                                                break;
                                            // Values such as Guids or byte arrays are stored as
                                            // their ToString text.
                                            case TypeCode.Object:
                                            case TypeCode.String:
                                                newCell.SetCellValue(Convert.ToString(obj));
                                                break;
                                            default:
                                                newCell.SetCellValue(Convert.ToString(obj));
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The existing file is touched only after the workbook is fully built, so a
                    // conversion error leaves it intact; clearing its attributes first lets a
                    // read-only file be deleted.
                    if (File.Exists(fileName))
                    {
                        File.SetAttributes(fileName, FileAttributes.Normal);
                        File.Delete(fileName);
                    }

                    // 写入Excel文件流
                    using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                    {
                        book.Write(stream);
                    }
                    // Reached only when the write finished without an exception.
                    result = true;
                }
                catch (Exception e)
                {
                    // 异常写入日志中
                    TestHelper.WriteLog(string.Format("导出数据到Excel失败, 原因:{0}", e.Message));
                }
            }
            return result;
        }
               
        /// <summary>
        /// 从Excel模板导入到DataTable中
        /// </summary>
        /// <param name="fileName">Excel模板路径</param>
        /// <returns></returns>
        public static DataTable Import(string fileName)
        {
            ISheet sheet = null;
            DataTable data = new DataTable();
            IWorkbook workbook = null;
            FileStream fs = null;
            int startRow = 0;
            try
            {
                // A missing file, or one not in the binary .xls format, throws here, and an empty
                // table is returned.
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                workbook = new HSSFWorkbook(fs);
                // Only the first sheet is read; any other sheets are ignored.
                sheet = workbook.GetSheetAt(0);
                if (sheet != null)
                {
                    IRow firstRow = sheet.GetRow(sheet.FirstRowNum);
                    // LastCellNum is one past the last cell index, so it equals the column count;
                    // a row three cells wide gives 3. If the sheet has no rows, firstRow is null, the
                    // call throws, and an empty table is returned.
                    int cellCount = firstRow.LastCellNum; //一行最后一个cell的编号 即总的列数

                    // The first physical row is read as data, not as a header, which matches
                    // Export writing no header row.
                    startRow = sheet.FirstRowNum;
                    int rowCount = sheet.LastRowNum;
                    // Columns are named "0", "1" and so on, and hold strings, so values written by
                    // Export come back as text.
                    for (int i = 0; i < cellCount; ++i)
                    {
                        data.Columns.Add(new DataColumn(i.ToString()));
                    }

                    // LastRowNum is inclusive, hence the <=; rows missing from the sheet come back
                    // null and are skipped.
                    for (int rowIndex = startRow; rowIndex <= rowCount; ++rowIndex)
                    {
                        IRow row = sheet.GetRow(rowIndex);
                        if (row != null)
                        {
                            DataRow dataRow = data.NewRow();
                            bool isEmpty = true;//是否空行
                            // Cells at or past cellCount are dropped, so a row wider than the
                            // first row is cut to that width; cells before FirstCellNum stay
                            // DBNull in the DataRow.
                            for (int j = row.FirstCellNum; j < cellCount; ++j)
                            {
                                if (row.GetCell(j) != null)
                                {
                                    dataRow[j] = row.GetCell(j).ToString();
                                    // A row counts as empty unless some cell has non-empty text;
                                    // for example, a row whose only cell holds "" is not added.
                                    if (!string.IsNullOrEmpty(row.GetCell(j).ToString()))
                                        isEmpty = false;
                                }
                            }
                            if (!isEmpty)
                                data.Rows.Add(dataRow);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed; rows added so far remain, so the caller may
                // get a partial table.
                TestHelper.WriteLog("ExcelToDataTable导入出错，原因：" + ex.Message);
            }
            finally
            {
                // Closes the stream after both success and failure.
                if (fs != null)
                    fs.Close();
            }

            return data;
        }
    }
}
