/*
 * Writes a report to one .xlsx sheet with ClosedXML, from top to bottom: title rows, header rows,
 * a bold row of column names, the body rows and an optional total row. The body columns, minus
 * those named in ExcludeField, decide which cells are written and how wide the merged and bold
 * ranges are. BodyData and FileName must be set; the other tables and ExcludeField may be null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Torvoza.Report.Export
{
    /// <summary>
    /// 报表汇出 Excel (.xlsx)：标题、表头、明细 (不含排除的栏位)、合计，允许时含货品图片
    /// </summary>
    public class ServerAspose
    {
        private const int PICTURE_HEIGHT = 60;

        /// <summary>
        /// 档案名称 (相对于程序目录)
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 表头资料：每行一列，各栏依次输出
        /// </summary>
        public DataTable HeaderData { get; set; }

        /// <summary>
        /// 标题资料：每行的第一栏为一行标题
        /// </summary>
        public DataTable TitleData { get; set; }

        public DataTable BodyData { get; set; }

        public DataTable TotalData { get; set; }

        public DataTable SchemeData { get; set; }

        public List<string> ExcludeField { get; set; }

        public bool AllowExportPicture { get; set; }

        public void BuildExcel()
        {
            List<DataColumn> columns = BodyData.Columns.Cast<DataColumn>()
                .Where(c => ExcludeField == null || !ExcludeField.Contains(c.ColumnName)).ToList();
            // At least 1, so the merged titles and bold ranges stay valid even when every column
            // is excluded.
            int width = Math.Max(columns.Count, 1);

            using (XLWorkbook book = new XLWorkbook())
            {
                IXLWorksheet sheet = book.Worksheets.Add("Report");
                int row = 1;
                if (TitleData != null)
                {
                    foreach (DataRow title in TitleData.Rows)
                    {
                        // Only the first column of each title row is used, merged across the body
                        // width, bold and centred.
                        sheet.Cell(row, 1).Value = Convert.ToString(title[0]);
                        sheet.Range(row, 1, row, width).Merge().Style.Font.SetBold().Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
                        row++;
                    }
                }
                if (HeaderData != null)
                {
                    foreach (DataRow header in HeaderData.Rows)
                    {
                        // Header rows use their own column count, not the body width, so they can
                        // run past the last body column.
                        for (int i = 0; i < HeaderData.Columns.Count; i++)
                            sheet.Cell(row, i + 1).Value = Convert.ToString(header[i]);
                        row++;
                    }
                }

                for (int i = 0; i < columns.Count; i++)
                    sheet.Cell(row, i + 1).Value = columns[i].ColumnName;
                sheet.Range(row, 1, row, width).Style.Font.SetBold();
                row++;

                foreach (DataRow body in BodyData.Rows)
                {
                    for (int i = 0; i < columns.Count; i++)
                    {
                        object value = body[columns[i]];
                        // Byte arrays are never written as values: the cell gets a picture when
                        // AllowExportPicture is set, and stays empty otherwise.
                        if (value is byte[])
                        {
                            if (AllowExportPicture) AddPicture(sheet, (byte[])value, row, i + 1);
                            continue;
                        }
                        SetValue(sheet.Cell(row, i + 1), value);
                    }
                    row++;
                }

                if (TotalData != null && TotalData.Rows.Count > 0)
                {
                    // The label goes into the first cell, but a non-null TotalData value for the
                    // first body column overwrites it; only the first TotalData row is used.
                    sheet.Cell(row, 1).Value = "合计";
                    for (int i = 0; i < columns.Count; i++)
                    {
                        if (TotalData.Columns.Contains(columns[i].ColumnName))
                            SetValue(sheet.Cell(row, i + 1), TotalData.Rows[0][columns[i].ColumnName]);
                    }
                    sheet.Range(row, 1, row, width).Style.Font.SetBold();
                }

                // A rooted FileName makes Path.Combine ignore the program directory; a missing
                // folder is created before saving.
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                book.SaveAs(path);
            }
        }

        private static void SetValue(IXLCell cell, object value)
        {
            if (value == null || value is DBNull) return;
            // DateTime, bool and string are IConvertible too, so they are tested before the
            // numeric branch, which stores any other IConvertible as a double, such as decimal
            // 12.5 as 12.5; null and DBNull leave the cell empty.
            if (value is DateTime) cell.Value = (DateTime)value;
            else if (value is bool) cell.Value = (bool)value;
            else if (value is string) cell.Value = (string)value;
            else if (value is IConvertible) cell.Value = Convert.ToDouble(value);
            else cell.Value = value.ToString();
        }

        private static void AddPicture(IXLWorksheet sheet, byte[] picture, int row, int column)
        {
            using (MemoryStream ms = new MemoryStream(picture))
            {
                sheet.AddPicture(ms).MoveTo(sheet.Cell(row, column)).WithSize(PICTURE_HEIGHT, PICTURE_HEIGHT);
            }
            // The picture is 60 by 60 pixels, and row height is in points, so 60 times 0.75 gives
            // a 45-point row that fits it.
            sheet.Row(row).Height = PICTURE_HEIGHT * 0.75;
        }
    }
}
