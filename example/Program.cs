/*
 * Runs three short demonstrations of the StdLib library in turn and prints each result: a
 * least-squares fit on six generated points, a Nelder-Mead minimisation of a two-variable
 * quadratic, and a round trip of three rows through an SQLite file in the temp folder. The y
 * values built for the fit are reused as the stored rows, so the regression loop must run before
 * the database part.
 */
using System;
using System.IO;
using StdLib.Database;
using StdLib.Math;

namespace StdLib.Example
{
    public static class Program
    {
        public static void Main()
        {
            // Linear regression on points made from y = 1 + 2*x1 - 3*x2 (plus a small wobble)
            Matrix mX = new Matrix(6, 2);
            Vector vY = new Vector(6);
            for (int i = 0; i < 6; i++)
            {
                mX[i, 0] = i;
                // Gives x2 = 0, 1, 4, 4, 1, 0 for i = 0..5, so the two columns are not
                // proportional; at i = 2, for example, y = 1 + 4 - 12 + 0.01 = -6.99.
                mX[i, 1] = i * i % 5;
                vY[i] = 1 + 2 * mX[i, 0] - 3 * mX[i, 1] + (i % 2 == 0 ? 0.01 : -0.01);
            }
            RegresionResult oFit = Regressor.Regress(vY, mX, 1e-9);
            Console.WriteLine("Regression: intercept (mean of y, the model being centred) {0:F3}, weights {1:F3} {2:F3}, adjusted R2 {3:F4}",
                oFit.Intercept, oFit.Parameters[0], oFit.Parameters[1], oFit.R2Adj);

            // Downhill-simplex minimum of (x-1)^2 + 10*(y+2)^2
            MinimizerNelderMead oMinimizer = new MinimizerNelderMead(
                vP => (vP[0] - 1) * (vP[0] - 1) + 10 * (vP[1] + 2) * (vP[1] + 2), new VectorR(2, 0.0), 0.5, 1e-10, 1e-12);
            int iSteps = 0;
            while (!oMinimizer.Step())
                iSteps++;
            Console.WriteLine("Nelder-Mead: minimum {0:F6} at ({1:F4}, {2:F4}) after {3} steps",
                oMinimizer.MinY, oMinimizer.MinX[0], oMinimizer.MinX[1], iSteps);

            // Rows written to and read from an SQLite file
            string sFile = Path.Combine(Path.GetTempPath(), "StdLibExample.db");
            // Removes the file left by an earlier run so that create table does not meet an
            // existing Points table; File.Delete does nothing when the file is absent.
            File.Delete(sFile);
            IDatabaseConnection oDb = new DatabaseConnectionSpec(DatabaseConnectionSpec.DatabaseTypeEnum.SQLite, sFile, "example").CreateConnection();
            oDb.ExecuteNonQuery("create table Points (X int, Y float)");
            for (int i = 0; i < 3; i++)
                oDb.ExecuteNonQuery("insert into Points values (" + i + ", " + vY[i].ToString(System.Globalization.CultureInfo.InvariantCulture) + ")");
            IDatabaseForwardReader oReader = oDb.CreateForwardReader("select X, Y from Points order by X");
            while (oReader.ReadNext())
                Console.WriteLine("SQLite row: X={0} Y={1}", oReader["X"], oReader["Y"]);
            oReader.Dispose();
            Console.WriteLine("SQLite count: {0}", oDb.ExecuteScalar("select count(*) from Points"));
            oDb.Dispose();
        }
    }
}
