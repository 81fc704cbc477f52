// 示例宿主：读取配置文件，调用 ActionList.CallAction(action, json) 并输出返回的 JSON
using System;
using System.Data.Common;
using SqlServerStandIn;
using Torvoza.Report.Server;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: Torvoza.Report.Host <Namespace.Class.Method> [json|-]");
    return 2;
}
// Registers the provider factory under its invariant name so DatabaseService can resolve the
// config's providerName through DbProviderFactories; this must run before CallAction.
DbProviderFactories.RegisterFactory(SqlServerStandInFactory.InvariantName, SqlServerStandInFactory.Instance);
string json = args.Length > 1 ? args[1] : "{}";
if (json == "-") json = Console.In.ReadToEnd();
Console.WriteLine(ActionList.CallAction(args[0], json));
return 0;
