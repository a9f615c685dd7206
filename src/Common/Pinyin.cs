using System.Text;

namespace DNTCommon
{
    /// <summary>
    /// 汉字拼音首字母（按 GB2312 一级汉字的拼音排序区间）
    /// </summary>
    public class Pinyin
    {
        private static readonly int[] starts = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52980, 53689, 54481, 55290 };
        private const string letters = "ABCDEFGHJKLMNOPQRSTWXYZ";

        public static string GetFirst(string text)
        {
            Encoding gb = Encoding.GetEncoding("gb2312");
            StringBuilder sb = new StringBuilder();
            foreach (char ch in text ?? "")
            {
                if (ch < 128)
                {
                    if (char.IsLetterOrDigit(ch))
                        sb.Append(char.ToUpper(ch));
                    continue;
                }
                byte[] b = gb.GetBytes(ch.ToString());
                if (b.Length != 2)
                    continue;
                int code = b[0] * 256 + b[1];
                for (int i = 0; i < letters.Length; i++)
                {
                    if (code >= starts[i] && code < starts[i + 1])
                    {
                        sb.Append(letters[i]);
                        break;
                    }
                }
            }
            return sb.ToString();
        }
    }
}
