/*
 * Return shapes for actions: Code and Message, with subclasses adding a Result property that holds
 * a DataSet, a string or any object.
 */
using System.Data;

namespace Torvoza.Core
{
    /// <summary>
    /// Action 返回结果，Code 为 0 表示成功
    /// </summary>
    public class Result
    {
        public int Code { get; set; }

        public string Message { get; set; }
    }

    public class ResultDataSet : Result
    {
        public DataSet Result { get; set; }
    }

    public class ResultString : Result
    {
        public string Result { get; set; }
    }

    public class ResultObject : Result
    {
        public object Result { get; set; }
    }
}
