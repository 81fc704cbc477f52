/*
 * Keeps a report's output items in insertion order, and updates an existing item in place when its
 * name is added again.
 */
using System.Collections.Generic;

namespace Torvoza.Controls
{
    /// <summary>
    /// 报表的输出项
    /// </summary>
    public class OutputItem
    {
        public string Name { get; set; }

        public string Caption { get; set; }

        public string Expression { get; set; }

        /// <summary>
        /// 是否为分组栏位 (非汇总)
        /// </summary>
        public bool IsGroup { get; set; }
    }

    /// <summary>
    /// 报表输出项的选择，按加入的顺序保存；同名的输出项以后加入的为准
    /// </summary>
    public class BaseOutputItemSelectProperties
    {
        public List<OutputItem> OutputItems { get; } = new List<OutputItem>();

        public void AddOutputItem(string name, string caption, string expression, bool isGroup)
        {
            // Names are compared case-sensitively; adding A, B, then A again keeps the order A, B,
            // with A holding the later caption, expression and group flag.
            OutputItem item = OutputItems.Find(p => p.Name == name);
            if (item == null)
            {
                item = new OutputItem { Name = name };
                OutputItems.Add(item);
            }
            item.Caption = caption;
            item.Expression = expression;
            item.IsGroup = isGroup;
        }
    }
}
