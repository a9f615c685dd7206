/*
 * Converts between Excel sheets and DataTables, keeping every cell value as text. Reading takes
 * the first sheet, uses its first row for column names and formats each later cell with a
 * DataFormatter. Writing builds a new .xlsx workbook with a header row of column names, then one
 * row per table row.
 */
using System.Data;
using System.IO;
using System.Web;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

/// <summary>
/// Excel 与 DataTable 互转（NPOI）；路径是相对当前页面的虚拟路径
/// </summary>
public class ExcelHelper
{
    /// <summary>
    /// 第一个工作表，第一行是列名
    /// </summary>
    public static DataTable ExcelToTable(string path)
    {
        using (FileStream fs = File.OpenRead(HttpContext.Current.Server.MapPath(path)))
        {
            // WorkbookFactory detects the workbook format from the stream.
            return SheetToTable(WorkbookFactory.Create(fs).GetSheetAt(0));
        }
    }

    public static DataTable SheetToTable(ISheet sheet)
    {
        DataTable dt = new DataTable(sheet.SheetName);
        DataFormatter f = new DataFormatter();
        f.UseCachedValuesForFormulaCells = true; // 公式取保存的结果，如 OLE DB
        IRow head = sheet.GetRow(sheet.FirstRowNum);
        if (head == null)
            return dt;
        // The column count comes from the header row's LastCellNum, so in every data row, cells to
        // the right of the last header cell are ignored.
        for (int c = 0; c < head.LastCellNum; c++)
            dt.Columns.Add(f.FormatCellValue(head.GetCell(c)).Trim());
        for (int r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
        {
            IRow row = sheet.GetRow(r);
            // Rows missing from the sheet are skipped rather than added as blank rows.
            if (row == null)
                continue;
            DataRow dr = dt.NewRow();
            for (int c = 0; c < dt.Columns.Count; c++)
                dr[c] = f.FormatCellValue(row.GetCell(c));
            dt.Rows.Add(dr);
        }
        return dt;
    }

    public static void TableToExcel(DataTable table, string path)
    {
        IWorkbook wb = new XSSFWorkbook();
        ISheet sheet = wb.CreateSheet(string.IsNullOrEmpty(table.TableName) ? "Sheet1" : table.TableName);
        IRow head = sheet.CreateRow(0);
        for (int c = 0; c < table.Columns.Count; c++)
            head.CreateCell(c).SetCellValue(table.Columns[c].ColumnName);
        for (int r = 0; r < table.Rows.Count; r++)
        {
            IRow row = sheet.CreateRow(r + 1);
            for (int c = 0; c < table.Columns.Count; c++)
                row.CreateCell(c).SetCellValue(table.Rows[r][c].ToString());
        }
        string file = HttpContext.Current.Server.MapPath(path);
        using (FileStream fs = File.Create(file))
        {
            wb.Write(fs);
        }
    }
}
