/*
 * Checks a user's right with one SQL query that returns -1 when RightList does not define the
 * right, 1 when UserRight grants it to the user, and 0 otherwise. All public overloads go through
 * one private method; only the Audit action also requires the grant's Audit flag, and the caller
 * chooses what an undefined right yields.
 */
using System.Data;
using System.Data.Common;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;

namespace Torvoza.Eip.DAL
{
    /// <summary>
    /// 用户权限：RightList 为数据库定义的权限，UserRight 为授予用户 ([Right]) 的权限
    /// </summary>
    public static class Right
    {
        public enum RightAction
        {
            /// <summary>
            /// 审核
            /// </summary>
            Audit
        }

        public static bool IsHaveRight(string userNo, string rightID)
        {
            return IsHaveRight(userNo, rightID, null, false);
        }

        public static bool IsHaveRight(string userNo, string rightID, RightAction action)
        {
            return IsHaveRight(userNo, rightID, action, false);
        }

        /// <param name="undefinedRight">数据库未定义该权限时的结果</param>
        public static bool IsHaveRight(string userNo, string rightID, RightAction action, bool undefinedRight)
        {
            // The cast selects the private nullable overload; without it, this call would resolve
            // to this same method and recurse.
            return IsHaveRight(userNo, rightID, (RightAction?)action, undefinedRight);
        }

        private static bool IsHaveRight(string userNo, string rightID, RightAction? action, bool undefinedRight)
        {
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.AppendLine("SELECT CASE WHEN NOT EXISTS (SELECT 1 FROM RightList WHERE RightID = @RightID) THEN -1");
            sbSQL.AppendLine("            WHEN EXISTS (SELECT 1 FROM UserRight A");
            sbSQL.AppendLine("                         WHERE A.UserNo = @UserNo AND A.RightID = @RightID");
            // A null action never equals Audit, so the two-argument overload only checks that a
            // UserRight row exists.
            if (action == RightAction.Audit)
                sbSQL.AppendLine("                           AND ISNULL(A.Audit, 0) = 1");
            sbSQL.AppendLine("                        ) THEN 1 ELSE 0 END");
            Database db = DatabaseService.NewDatabase();
            DbCommand cmd = db.GetSqlStringCommand(sbSQL.ToString());
            db.AddInParameter(cmd, "@UserNo", DbType.AnsiString, userNo);
            db.AddInParameter(cmd, "@RightID", DbType.AnsiString, rightID);
            int result = ConvertService.ConvertToInt(db.ExecuteScalar(cmd));
            // With undefinedRight false, an undefined right gives false; otherwise 1 gives true
            // and 0 gives false.
            return result < 0 ? undefinedRight : result == 1;
        }
    }
}
