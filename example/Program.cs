// Does Excel's part: calls the add-in's sheet functions with cell values and ranges, and prints
// what each cell or spilled block would show.
using System;
using RenroBex;

/// <summary>
/// Plays the spreadsheet's part. It calls each ExcelFuncs function once and prints what comes back,
/// and it asserts nothing about the numbers.
/// </summary>
class Program
{
    static void Main()
    {
        // =SayHello("Excel")
        Show("SayHello", ExcelFuncs.SayHello("Excel"));

        // =Calibrate3FVolfromNormalizedStrike(100, A1:A5, B1:B5, 1)
        double[] strikes = { 80, 90, 100, 110, 120 };
        double[] vols = { 0.26, 0.23, 0.21, 0.20, 0.205 };
        // The strike and vol arrays are paired by position, so strike 80 goes with vol 0.26. The
        // last argument is the maturity in years.
        Show("Calibrate3FVolfromNormalizedStrike", ExcelFuncs.Calibrate3FVolfromNormalizedStrike(101, strikes, vols, 1.0));

        // =AmericanOptionBJSPrice(100, 105, TODAY(), TODAY()+365, "Put", 25%, 1%, 3%, TODAY())
        DateTime today = DateTime.Today;
        // Excel passes percentage cells as fractions, so 25% arrives as 0.25. Expiry is one year
        // after the valuation date.
        Show("AmericanOptionBJSPrice", ExcelFuncs.AmericanOptionBJSPrice(100, 105, today, today.AddYears(1), "Put", 0.25, 0.01, 0.03, today));

        // =PriceIrSwap(valuation, settlement, "US", deposits, futures, swaps, OIS, swap)
        DateTime valuation = new DateTime(2020, 1, 15), settlement = new DateTime(2020, 1, 17);
        // Each row is one swap quote: the rate, the tenor, then three convention strings.
        object[,] swapsGrid =
        {
            { 0.0170, "2Y", "Annual", "ModFol", "30/360" },
            { 0.0175, "5Y", "Annual", "ModFol", "30/360" },
            { 0.0185, "10Y", "Annual", "ModFol", "30/360" },
        };
        // Each OIS quote is a rate and a tenor.
        object[,] oisGrid = { { 0.0155, "1Y" }, { 0.0150, "2Y" }, { 0.0152, "5Y" }, { 0.0160, "10Y" } };
        // The swap is a 9-by-2 block, and cells left null act as blank cells. Dates go in as OLE
        // Automation serial numbers, as Excel passes them. Row 0 holds the notional, rows 1 and 3
        // the start and end, and row 8 column 1 the fixed rate.
        object[,] inputSwap = new object[9, 2];
        inputSwap[0, 0] = 1e6;
        inputSwap[1, 0] = settlement.ToOADate();
        inputSwap[3, 0] = settlement.AddYears(5).ToOADate();
        inputSwap[7, 0] = "Semi";
        inputSwap[8, 0] = 0.0;
        inputSwap[8, 1] = 0.0175;
        // Empty 1-by-1 blocks fill the deposit and futures ranges, so only the swap and OIS grids
        // feed the curves.
        Show("PriceIrSwap", ExcelFuncs.PriceIrSwap(valuation, settlement, "US", new object[1, 1], new object[1, 1], swapsGrid, oisGrid, inputSwap));
    }

    /// <summary>
    /// A 2-D result prints row by row with tab-separated cells, like a spilled range. Any other
    /// result, including returned error text, prints on one line.
    /// </summary>
    static void Show(string function, object result)
    {
        Console.WriteLine("=" + function);
        if (result is object[,] block)
        {
            for (int i = 0; i < block.GetLength(0); i++)
            {
                string[] row = new string[block.GetLength(1)];
                for (int j = 0; j < row.Length; j++)
                    row[j] = Convert.ToString(block[i, j]);
                Console.WriteLine("  " + string.Join("\t", row));
            }
        }
        else
            Console.WriteLine("  " + result);
    }
}
