// Stand-in for Excel-DNA's ExcelDna.Integration, which the package registry here does not serve.
// It holds only what the add-in uses: the ExcelFunction attribute and its Description.
using System;

namespace ExcelDna.Integration
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExcelFunctionAttribute : Attribute
    {
        public string Description { get; set; }
    }
}
