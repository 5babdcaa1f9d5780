/*
 * Writes DataSets to binary .xls workbooks through NPOI's HSSF classes and reads a workbook's
 * first sheet back into a DataTable. The extension-method Export builds every sheet and saves the
 * file in one synchronous pass, returning success as a bool. The callback-driven Export instead
 * walks the tables one at a time through a private recursive overload. That overload hands each
 * filled sheet to a per-table callback with a continuation, and saves the file in a completion
 * action after the last table. Import reads .xls cells as strings, while ExcelToTable picks the
 * HSSF or XSSF reader by extension and takes typed columns from the header row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using NPOI.HSSF.UserModel;
using System.IO;

using NPOI.SS.UserModel;
 

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// Static so that the first Export can be called as an extension method on DataSet.
    /// </summary>
    public static class ExcelHepler
    {       
        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool Export(this DataSet dataSet, string fileName)
        {
            bool result = false;
            // A null DataSet or an empty file name returns false without touching the disk.
            if (dataSet != null && !string.IsNullOrEmpty(fileName))
            {
                try
                {
                    var hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook();
                    if (dataSet.Tables.Count > 0)
                    {
                        NPOI.SS.UserModel.ISheet sheet;
                        NPOI.SS.UserModel.IRow dataRow;
                        NPOI.SS.UserModel.ICell newCell;
                        int column;
                        DataRowCollection rows;
                        Object obj;
                        // Each table becomes one sheet with a generated name and no header row;
                        // table row i lands on sheet row i.
                        foreach (DataTable dataTable in dataSet.Tables)
                        {
                            column = dataTable.Columns.Count;
                            sheet = hssfworkbook.CreateSheet();
                            rows = dataTable.Rows;
                            for (int i = 0; i < rows.Count; i++)
                            {
                                dataRow = sheet.CreateRow(i);
                                for (int j = 0; j < column; j++)
                                {
                                    obj = rows[i][j];
                                    // Null and DBNull values leave the cell uncreated, so the cell
                                    // stays absent in the file rather than holding an empty
                                    // string.
                                    if (Convert.IsDBNull(obj) || obj == null)
                                    {
                                        continue;
                                    }
                                    newCell = dataRow.CreateCell(j);

                                    // Every numeric type is written as a double, so Int64, UInt64
                                    // and Decimal values beyond double precision are rounded.
                                    // Types without a matching case are written as their string
                                    // form.
                                    switch (Type.GetTypeCode(obj.GetType()))
                                    {
                                        case TypeCode.Empty:
                                        case TypeCode.DBNull: continue;
                                        case TypeCode.Boolean: newCell.SetCellValue(Convert.ToBoolean(obj)); break;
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
                                        case TypeCode.Decimal: newCell.SetCellValue(Convert.ToDouble(obj)); break;
                                        // No cell style is applied here, unlike the callback path,
                                        // which gives date cells a date format.
                                        case TypeCode.DateTime: newCell.SetCellValue(Convert.ToDateTime(obj)); break;
                                        case TypeCode.Object: 
                                        case TypeCode.String: newCell.SetCellValue(Convert.ToString(obj)); break;
                                        default: newCell.SetCellValue(Convert.ToString(obj)); break;
                                    }
                                }
                            }
                        }
                    }
                    // The attribute reset lets a read-only file be deleted; deleting first means
                    // the new stream never appends to old content.
                    if (System.IO.File.Exists(fileName))
                    {
                        System.IO.File.SetAttributes(fileName, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(fileName);
                    }
                    // The workbook is complete in memory before the file is opened. Any exception
                    // while building or writing is swallowed and reported only as a false return.
                    using (var fileSteam = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                    {
                        hssfworkbook.Write(fileSteam);
                    }
                    result = true;
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// 导出Excel，包含列标题
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="fileName"></param>
        /// <param name="isGenColumnHeader"></param>
        /// <param name="completeCallback"></param>
        public static void Export(DataSet dataSet, string fileName, bool isGenColumnHeader,Action<bool,string> completeCallback)
        {
            // Uses a single header row and no per-table callback, so the default callback inside
            // the full overload decides whether to continue.
            Export(dataSet, fileName, isGenColumnHeader,1, null, completeCallback);
        }

        /// <summary>
        /// 导出Excel，包含列标题
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="fileName"></param>
        /// <param name="isGenColumnHeader"></param>
        /// <param name="columnHeaderRowSpan">列头组跨行数</param>
        /// <param name="callback"></param>
        /// <param name="completeCallback"></param>
        public static void Export(DataSet dataSet, string fileName, bool isGenColumnHeader, int columnHeaderRowSpan, Action<bool, DataTable, ISheet,  Action> callback, Action<bool, string> completeCallback)
        {
            // A null DataSet or an empty file name returns silently, and completeCallback is never
            // invoked.
            if (dataSet != null && !string.IsNullOrEmpty(fileName))
            {
                NPOI.HSSF.UserModel.HSSFWorkbook hssfWorkbook = new NPOI.HSSF.UserModel.HSSFWorkbook();
                if (dataSet.Tables.Count>0)
                {
                    // Completion runs only when the set has at least one table; with none,
                    // completeCallback is never invoked. Without a per-table callback, a table that
                    // fails to fill ends the export as failed, and nothing is saved.
                    ExcelHepler.Export(dataSet,0, hssfWorkbook, isGenColumnHeader, columnHeaderRowSpan, callback ?? ((filled, table, sheet, next) => {
                        // On failure the second argument of completeCallback carries the failing
                        // table's name, not an error text. On success the message passed later is
                        // an empty string.
                        if (filled) next(); else if (completeCallback != null) completeCallback(false, table.TableName);
                    }), () => {
                        // Runs once, after the recursion passes the last table; the file is
                        // deleted and written only at this point. If a caller's callback defers
                        // next(), this and completeCallback run whenever that continuation is
                        // invoked.
                        bool result = false;
                        string resultMessage = "";
                        try
                        {
                            if (System.IO.File.Exists(fileName))
                            {
                                System.IO.File.SetAttributes(fileName, System.IO.FileAttributes.Normal);
                                System.IO.File.Delete(fileName);
                            }
                            using (var fileSteam = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                            {
                                hssfWorkbook.Write(fileSteam);
                            }
                            result = true;
                        }
                        catch (Exception ex)
                        {
                            result = false;
                            // The exception message becomes the message argument of
                            // completeCallback.
                            resultMessage = ex.Message;
                        }

                        if (completeCallback != null)
                        {
                            completeCallback(result, resultMessage);
                        }
                    });
                }
            }
            
        }

        /// <summary>
        /// 逐个导出数据表到工作簿
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="index"></param>
        /// <param name="workBook"></param>
        /// <param name="isGenColumnHeader"></param>
        /// <param name="columnHeaderRowSpan"></param>
        /// <param name="callback"></param>
        /// <param name="completeCallback"></param>
        private static void Export(DataSet ds, int index,NPOI.HSSF.UserModel.HSSFWorkbook workBook, bool isGenColumnHeader, int columnHeaderRowSpan, Action<bool, DataTable, ISheet, Action> callback,Action completeCallback)
        {
            // Recursion ends when index passes the last table. Recursion depth therefore equals
            // the table count, unless a callback defers the continuation.
            if (index >= ds.Tables.Count)
            {
                if (completeCallback!=null)
                {
                    completeCallback();
                }                
                return;
            }

            bool result = false;
            // The sheet is added before filling, so a table that throws part-way still leaves a
            // partly filled sheet in the workbook.
            NPOI.SS.UserModel.ISheet sheet = workBook.CreateSheet();
            // Both styles are locals, so each table gets its own style objects; dateStyle is
            // created only when the table has a date value.
            NPOI.SS.UserModel.ICellStyle centerStyle=null;
            NPOI.SS.UserModel.ICellStyle dateStyle = null;

            DataTable dataTable = ds.Tables[index];
            
            int column = dataTable.Columns.Count;
            DataRowCollection rows = dataTable.Rows;
            try
            {
                NPOI.SS.UserModel.IRow dataRow;
                NPOI.SS.UserModel.ICell newCell;
                int dataRowIndex = 0;
                // A span of 0 or less is treated as 1.
                columnHeaderRowSpan = columnHeaderRowSpan <= 0 ? 1 : columnHeaderRowSpan;
                if (isGenColumnHeader)
                {
                    // Data rows start below the header block. Example: a span of 3 uses rows 0 to
                    // 2 for headers, and the first data row is row 3.
                    dataRowIndex = columnHeaderRowSpan;
                    for (int i = 0; i < columnHeaderRowSpan; i++)
                    {
                        sheet.CreateRow(i);
                    }

                    if (centerStyle == null)
                    {
                        centerStyle = workBook.CreateCellStyle();
                        //水平单位内容居中     
                        centerStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                        centerStyle.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Top;
                    }

                    // Each column name is written into every header row. Once the rows are merged,
                    // the top cell styled with centerStyle is the one shown.
                    for (int j = 0; j < dataTable.Columns.Count; j++)
                    {
                        for (int rowIndex = 0; rowIndex < columnHeaderRowSpan; rowIndex++)
                        {
                            dataRow = sheet.GetRow(rowIndex);
                            newCell = dataRow.CreateCell(j);
                            newCell.SetCellValue(dataTable.Columns[j].ColumnName.ToString());
                        }
                        NPOI.SS.Util.CellRangeAddress range = null;
                        // Always true after the clamp above; a one-row header is not merged
                        // (NPOI refuses a merged region of a single cell).
                        if (columnHeaderRowSpan>=1)
                        {
                            // The range covers rows 0 through span-1 of column j only, so each
                            // column merges vertically and never across columns.
                            range = new NPOI.SS.Util.CellRangeAddress(0, columnHeaderRowSpan-1, j, j);
                            if (columnHeaderRowSpan > 1) sheet.AddMergedRegion(range);
                            dataRow = sheet.GetRow(0);
                            newCell = dataRow.GetCell(j);
                            newCell.CellStyle = centerStyle;
                        }
                        
                        
                    }
                }

                // Without a header, dataRowIndex stays 0 and data starts on the first row.
                for (int i = 0; i < rows.Count; i++)
                {
                    dataRow = sheet.CreateRow(i + dataRowIndex);
                    for (int j = 0; j < column; j++)
                    {
                        var obj = rows[i][j];
                        if (Convert.IsDBNull(obj) || obj == null)
                        {
                            continue;
                        }
                        // Same type mapping as the synchronous Export, except that date values
                        // also get a cell style.
                        newCell = dataRow.CreateCell(j);

                        switch (Type.GetTypeCode(obj.GetType()))
                        {
                            case TypeCode.Empty:
                            case TypeCode.DBNull: continue;
                            case TypeCode.Boolean: newCell.SetCellValue(Convert.ToBoolean(obj)); break;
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
                            case TypeCode.Decimal: newCell.SetCellValue(Convert.ToDouble(obj)); break;
                            case TypeCode.DateTime: {
                                    if (dateStyle == null)
                                    {
                                        dateStyle = workBook.CreateCellStyle();
                                        var format= workBook.CreateDataFormat();
                                        // The date format is assigned to a style shared by all
                                        // date cells of this table, so Excel shows the stored
                                        // serial number as a date.
                                        dateStyle.DataFormat = 22;
                                    }
                                    newCell.CellStyle = dateStyle;
                                    newCell.SetCellValue(Convert.ToDateTime(obj));
                                } break;
                            case TypeCode.Object:
                            case TypeCode.String: newCell.SetCellValue(Convert.ToString(obj)); break;
                            default: newCell.SetCellValue(Convert.ToString(obj)); break;
                        }
                    }
                }
                result = true;
            }
            catch (System.Exception)
            {
                // A failed fill is still passed to the callback, which decides whether the export
                // goes on; with no callback it moves on to the next table anyway.
                result = false;
            }
            if (callback!=null)
            {
                // The callback receives the sheet, so it can adjust it before calling the
                // continuation. Not calling the continuation stops the export, and the file is
                // never written.
                callback(result, dataTable, sheet, () => {
                    Export(ds, index + 1, workBook, isGenColumnHeader, columnHeaderRowSpan, callback, completeCallback);
                });
            }
            else
            {
                // With no callback the export continues unconditionally, whether or not this table
                // filled.
                Export(ds, index + 1, workBook, isGenColumnHeader, columnHeaderRowSpan, callback, completeCallback);
            }
            
        }

        /// <summary>
        /// 导入（hasHead为true时跳过第一行）
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="hasHead"></param>
        /// <returns></returns>
        public static DataTable Import(string fileName,bool hasHead=false)
        {
            // Only the HSSF reader is used, so only .xls content can be read. Any failure returns
            // the table built so far, possibly empty.
            ISheet sheet = null;
            DataTable data = new DataTable();
            FileStream fileStream = null;
            int startRow = 0;
            try
            {
                fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                IWorkbook workBook = new HSSFWorkbook(fileStream);
                sheet = workBook.GetSheetAt(0);
                if (sheet != null)
                {
                    // Throws when the sheet has no rows; the catch below turns that into an empty
                    // result.
                    int cellCount = sheet.GetRow(sheet.FirstRowNum).LastCellNum; //总列数 
                    startRow = sheet.FirstRowNum;
                    int rowCount = sheet.LastRowNum; //总行数 
                    for (int i = 0; i < cellCount; i++)
                    {
                        // Columns get index names and the default string type, so every value is
                        // stored as text.
                        data.Columns.Add(new DataColumn(i.ToString()));
                    }

                    // The header is the sheet's first existing row.
                    if (hasHead)
                    {
                        startRow++;
                    }
                    for (int i = startRow; i <= rowCount; ++i)
                    {
                        IRow row = sheet.GetRow(i);
                        // Rows missing from the sheet are skipped instead of producing blank
                        // DataRows.
                        if (row == null) continue; //没有数据的行默认是null　　　　
                        DataRow dataRow = data.NewRow();
                        bool isEmpty = true;
                        // Cells beyond the first row's width are ignored.
                        for (int j = row.FirstCellNum; j < cellCount; ++j)
                        {
                            if (row.GetCell(j) != null)
                            {
                                // Each value is the cell's ToString text; cells before the row's
                                // first cell are left DBNull.
                                dataRow[j] = row.GetCell(j).ToString();
                                if (!string.IsNullOrEmpty(row.GetCell(j).ToString())) {
                                    isEmpty = false;
                                }

                            }
                        }
                        // A row whose cells are all missing or empty is dropped.
                        if (isEmpty) continue;

                        data.Rows.Add(dataRow);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Closed in finally, so the file handle is released on both success and failure.
                if (fileStream != null)
                    fileStream.Close();
            }
            return data;
        }

        /// <summary>
        /// Excel导入到DataTable中
        /// </summary>
        /// <param name="file">excel文件路径</param>
        /// <returns></returns>
        public static DataTable ExcelToTable(string file)
        {
            DataTable dt = new DataTable();       
            // Only an extension of exactly ".xls", compared case-insensitively, uses HSSF; every
            // other extension, including none, is read with the XSSF reader. Unlike Import, no
            // exception is caught here.
            string fileType = System.IO.Path.GetExtension(file).ToLower();
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                IWorkbook xssfworkbook;
                if (fileType.Equals(".xls"))
                {                    
                    xssfworkbook = new HSSFWorkbook(stream);
                }
                else
                {
                    xssfworkbook = new NPOI.XSSF.UserModel.XSSFWorkbook(stream);
                }
                ISheet sheet = xssfworkbook.GetSheetAt(0);
                
                // The header is the sheet's first existing row, and its width sets the number of
                // columns read from every row.
                NPOI.SS.UserModel.IRow headerRow = sheet.GetRow(sheet.FirstRowNum);
                List<int> cellList = new List<int>();
                for (int i = 0; i < headerRow.LastCellNum; i++)
                {
                    // The column name is the header value's text, and the column type is that
                    // value's runtime type. Example: a header cell holding 5 creates a double
                    // column named "5". Data cells below must convert to that type, and duplicate
                    // names make Columns.Add throw.
                    object columnType = GetValueType(headerRow.GetCell(i));
                    if (columnType == null || columnType.ToString() == string.Empty)
                    {
                        // A blank or missing header cell gives a column named by its index.
                        dt.Columns.Add(new DataColumn(i.ToString()));
                    }
                    else
                    {
                        dt.Columns.Add(new DataColumn(columnType.ToString(), columnType.GetType()));
                    }
                    cellList.Add(i);
                }
                // Data rows start after the header; missing rows produce an empty DataRow that is
                // never added.
                for (int i = sheet.FirstRowNum + 1; i <= sheet.LastRowNum; i++)
                {
                    DataRow dataRow = dt.NewRow();
                    // isEmpty is set true once a non-formula cell yields a non-empty value, and
                    // only rows with it set are added. A row holding only formula cells is
                    // therefore dropped.
                    bool isEmpty = false;
                    foreach (int j in cellList)
                    {
                        if (sheet.GetRow(i) != null)
                        {
                            if (sheet.GetRow(i).GetCell(j) != null)
                            {
                                if (sheet.GetRow(i).GetCell(j).CellType == NPOI.SS.UserModel.CellType.Formula)
                                {
                                    // A formula cell stores its cached result: a numeric result as
                                    // number text, otherwise the cached string value.
                                    string str = sheet.GetRow(i).GetCell(j).CachedFormulaResultType == NPOI.SS.UserModel.CellType.Numeric ? sheet.GetRow(i).GetCell(j).NumericCellValue.ToString() : sheet.GetRow(i).GetCell(j).StringCellValue;
                                    dataRow[j] = str;
                                }
                                else
                                {
                                    //其他类型的调用GetValueType取得相应的值  
                                    dataRow[j] = GetValueType(sheet.GetRow(i).GetCell(j));
                                    if (dataRow[j] != null && dataRow[j].ToString()!= string.Empty)
                                    {
                                        isEmpty = true;
                                    }
                                }
                            }
                        }
                    }
                    if (isEmpty)
                    {
                        dt.Rows.Add(dataRow);
                    }
                    
                }
            }
            return dt;
        }

        /// <summary>
        /// 根据cell单元格类型的值返回cell的值  
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        private static object GetValueType(NPOI.SS.UserModel.ICell cell)
        {
            // Returns null for a missing or blank cell, the typed value for boolean, numeric and
            // string cells, and the error code for error cells. Formula and unrecognized cells
            // give "=" followed by the formula text, which is how a formula in the header row
            // becomes a column name.
            if (cell == null)
                return null;

            switch (cell.CellType)
            {
                case NPOI.SS.UserModel.CellType.Blank: //BLANK:  
                    return null;
                case NPOI.SS.UserModel.CellType.Boolean: //BOOLEAN:  
                    return cell.BooleanCellValue;
                case NPOI.SS.UserModel.CellType.Numeric: //NUMERIC:  
                    return cell.NumericCellValue;
                case NPOI.SS.UserModel.CellType.String: //STRING:  
                    return cell.StringCellValue;
                case NPOI.SS.UserModel.CellType.Error: //ERROR:  
                    return cell.ErrorCellValue;
                case NPOI.SS.UserModel.CellType.Formula: //FORMULA:  
                default:
                    return "=" + cell.CellFormula;
            }
        } 
    }
}
