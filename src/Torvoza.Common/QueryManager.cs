/*
 * Holds query parameters and copies them onto an ADO.NET command, adding a missing @ prefix and
 * sending null as DBNull.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace Torvoza.Common
{
    /// <summary>
    /// 查询的参数
    /// </summary>
    public class QueryManager
    {
        public List<Torvoza.Report.Server.DbParameter> Parameters { get; } = new List<Torvoza.Report.Server.DbParameter>();

        public void SetParameter(DbCommand command)
        {
            // Each call appends the whole list again, so a second call on one command adds every
            // parameter twice; ParaName BeginDate becomes @BeginDate.
            foreach (Torvoza.Report.Server.DbParameter p in Parameters)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = p.ParaName.StartsWith("@") ? p.ParaName : "@" + p.ParaName;
                parameter.DbType = p.DbType;
                parameter.Value = p.Value ?? System.DBNull.Value;
                command.Parameters.Add(parameter);
            }
        }
    }
}
