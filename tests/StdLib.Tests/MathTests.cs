/*
 * Unit tests for the StdLib.Math types: vectors and matrices with their operators, editing,
 * determinants and inversion, linear regression, three minimizers on a quadratic bowl, a
 * feed-forward neural net and a NaN helper. The helper M fills a matrix through its single flat
 * index, and the row and column checks below show that this order is row-major. Each test first
 * checks results worked out by hand and then the exceptions thrown on mismatched or degenerate
 * input.
 */
using System;
using StdLib.Math;
using Xunit;

namespace StdLib.Tests
{
    public class MathTests
    {
        private static Vector V(params double[] adValues) { return new Vector(adValues, false); }

        /// <summary>
        /// Creates an iDim1 x iDim2 matrix and copies adValues in through the flat indexer, row
        /// after row; cells past the given values keep what the constructor put there.
        /// </summary>
        private static Matrix M(int iDim1, int iDim2, params double[] adValues)
        {
            Matrix oM = new Matrix(iDim1, iDim2);
            for (int i = 0; i < adValues.Length; i++)
                oM[i] = adValues[i];
            return oM;
        }

        /// <summary>
        /// Checks that the lengths match, then compares element by element within dTolerance,
        /// naming the failing index in the message.
        /// </summary>
        private static void AssertNear(double[] adExpected, VectorR vActual, double dTolerance)
        {
            Assert.Equal(adExpected.Length, vActual.Dim);
            for (int i = 0; i < adExpected.Length; i++)
                Assert.True(System.Math.Abs(adExpected[i] - vActual[i]) <= dTolerance, "element " + i + ": expected " + adExpected[i] + ", got " + vActual[i]);
        }

        [Fact]
        public void Vector_ArithmeticStatisticsAndEditing()
        {
            Vector vX = V(3, -4, 0, 5);
            Vector vY = V(1, 2, 3, 4);
            Assert.Equal(new double[] { 4, -2, 3, 9 }, (vX + vY).InternalArray);
            Assert.Equal(new double[] { 2, -6, -3, 1 }, (vX - vY).InternalArray);
            // With vX = (3,-4,0,5) and vY = (1,2,3,4), the dot product is 3-8+0+20 = 15 and |vX| =
            // sqrt(9+16+0+25) = sqrt(50).
            Assert.Equal(15.0, vX * vY);
            Assert.Equal(new double[] { 6, -8, 0, 10 }, (2 * vX).InternalArray);
            Assert.Equal(new double[] { 1.5, -2, 0, 2.5 }, (vX / 2).InternalArray);
            Assert.Equal(new double[] { -3, 4, 0, -5 }, (-vX).InternalArray);
            Assert.Equal(System.Math.Sqrt(50), vX.Abs);
            Assert.Equal(4.0, vX.Sum);
            Assert.Equal(1.0, vX.Avg);
            // Var divides by the element count: deviations from the mean 1 are 2,-5,-1,4, their
            // squares sum to 46, and 46/4 = 11.5. RemoveAvg returns those same deviations.
            Assert.Equal(11.5, vX.Var);
            Assert.Equal(5.0, vX.MaxAbsElement);
            Assert.Equal(new double[] { 2, -5, -1, 4 }, vX.RemoveAvg().InternalArray);
            // A negative multiple still counts as parallel, so the sign of the direction is
            // ignored.
            Assert.True(vY.IsParallel(-3 * vY, 1e-9));
            Assert.False(vY.IsParallel(vX, 1e-9));
            Assert.Equal(3, V(1, 2, 1, 3).CountDistinct());

            // Index 0 prepends, and the vector then has 5 elements, so index 5 appends. One past
            // the end is the highest accepted index, as the throw on index 6 for the four-element
            // vX shows.
            vY.InsertElement(0, -1);
            vY.InsertElement(5, 9);
            Assert.Equal(new double[] { -1, 1, 2, 3, 4, 9 }, vY.InternalArray);
            double[] adPart = new double[2];
            // FillArray copies adPart.Length elements starting at index 3 of (-1,1,2,3,4,9),
            // giving 3 and 4.
            vY.FillArray(adPart, 3);
            Assert.Equal(new double[] { 3, 4 }, adPart);
            vY.Init(7);
            Assert.Equal(42.0, vY.Sum);

            // Binary operators need equal dimensions. FillArray throws when start plus target
            // length (2+3) runs past four elements, and a zero-length vector cannot be built.
            Assert.Throws<MathException>(() => vX + V(1, 2));
            Assert.Throws<MathException>(() => vX * V(1, 2));
            Assert.Throws<MathException>(() => vX.InsertElement(6, 0));
            Assert.Throws<Exception>(() => vX.FillArray(new double[3], 2));
            Assert.Throws<MathException>(() => new Vector(0));
        }

        [Fact]
        public void Matrix_ProductsRowsColumnsDeterminantAndInverse()
        {
            // oA is [[1,2,3],[4,5,6]]; ~ transposes it, so oB[2,1] is oA[1,2] = 6.
            Matrix oA = M(2, 3, 1, 2, 3, 4, 5, 6);
            Matrix oB = ~oA;
            Assert.Equal(3, oB.Dim1);
            Assert.Equal(6.0, oB[2, 1]);
            // oA times its transpose is [[14,32],[32,77]], and new Vector flattens a matrix row by
            // row.
            Matrix oAB = oA * oB;
            Assert.Equal(new double[] { 14, 32, 32, 77 }, new Vector(oAB).InternalArray);
            Assert.Equal(new double[] { 14, 32 }, (oA * V(1, 2, 3)).InternalArray);
            // A vector on the left acts as a row vector: (1,2) x oA = (1+8, 2+10, 3+12).
            Assert.Equal(new double[] { 9, 12, 15 }, (V(1, 2) * oA).InternalArray);
            // Warp is x'Ay: oA y = (14,32), then (1,2) dot (14,32) = 78.
            Assert.Equal(1 * (1 + 4 + 9) + 2 * (4 + 10 + 18), oA.Warp(V(1, 2), V(1, 2, 3)));
            Assert.Equal(new double[] { 2, 5 }, oA.GetColumn(1).InternalArray);
            Assert.Equal(new double[] { 4, 5, 6 }, oA.GetRow(1).InternalArray);
            Assert.Equal(new double[] { 1, 3, 4, 6 }, new Vector(oA.RemoveColumn(1)).InternalArray);
            // RemoveCross drops row 0 and column 1 together, leaving (4,6).
            Assert.Equal(new double[] { 4, 6 }, new Vector(oA.RemoveCross(0, 1)).InternalArray);
            Assert.Equal(new double[] { 1, 2, 3, 7, 8, 9, 4, 5, 6 }, new Vector(oA.InsertRow(1, V(7, 8, 9))).InternalArray);
            Assert.Equal(new double[] { 0, 1, 2, 3, 0, 4, 5, 6 }, new Vector(oA.InsertColumn(0, V(0, 0))).InternalArray);
            // InsertCross adds row 1 and column 1 at once. The row vector fills the new row
            // outside the crossing, the column vector fills the new column, and the scalar 9 goes
            // to the crossing, giving [[1,7,2,3],[8,9,10,11],[4,12,5,6]].
            Assert.Equal(new double[] { 1, 7, 2, 3, 8, 9, 10, 11, 4, 12, 5, 6 }, new Vector(oA.InsertCross(1, 1, V(8, 10, 11), V(7, 12), 9)).InternalArray);
            // Column means are 2.5, 3.5 and 4.5, so each column becomes (-1.5, 1.5).
            Assert.Equal(new double[] { -1.5, -1.5, -1.5, 1.5, 1.5, 1.5 }, new Vector(oA.RemoveAvgColumnwise()).InternalArray);
            // Row 1 becomes twice row 0, which leaves only one independent row.
            oA.InitRow(1, V(2, 4, 6));
            Assert.Equal(1, oA.CountIndependentRows(1e-9));

            Matrix oC = M(3, 3, 2, 0, 1, 1, 3, 2, 1, 1, 1);
            // Cofactor expansion along the first row of [[2,0,1],[1,3,2],[1,1,1]] gives 2 - 2 = 0.
            Assert.Equal(2 * (3 - 2) - 0 + 1 * (1 - 3), oC.Det(), 12);
            Matrix oD = M(2, 2, 4, 7, 2, 6);
            Assert.Equal(10.0, oD.Det(), 12);
            // det = 4*6 - 7*2 = 10, so the inverse is [[6,-7],[-2,4]] / 10, and multiplying back
            // must give the 2x2 identity.
            AssertNear(new[] { 0.6, -0.7, -0.2, 0.4 }, oD.Invert(1e-9), 1e-12);
            AssertNear(new Vector(MatrixR.I(2)).InternalArray, oD * oD.Invert(1e-9), 1e-12);
            // [[1,2],[2,4]] has determinant 0 and is reported as ZeroDet. A non-square matrix
            // cannot be inverted, and a 2x3 by 2x3 product has mismatched inner dimensions.
            MathException oError = Assert.Throws<MathException>(() => M(2, 2, 1, 2, 2, 4).Invert(1e-9));
            Assert.Equal(MathException.ExceptionTypes.ZeroDet, oError.ExceptionType);
            Assert.Throws<MathException>(() => M(2, 3).Invert(1e-9));
            Assert.Throws<MathException>(() => oA * oA);

            Assert.Equal(1.0, MatrixSq.I(3)[2, 2]);
            MatrixSym oSym = MatrixSym.I(3);
            oSym[0, 2] = 5;
            Assert.Equal(5.0, oSym[2, 0]);
            // Flat index 7 in a 3x3 matrix is row 2, column 1 (2*3+1), which reads back as [1,2]
            // by symmetry.
            oSym[7] = -1;
            Assert.Equal(-1.0, oSym[1, 2]);
        }

        [Fact]
        public void Regressor_FindsKnownCoefficients_AndChecksItsInput()
        {
            // Six observations of three regressors, the third being the constant 5; Y = 3 + 2 x0 -
            // x1 fits them exactly.
            double[,] adX = { { 0, 1, 5 }, { 1, 0, 5 }, { 2, 3, 5 }, { 3, 1, 5 }, { 4, 4, 5 }, { 5, 2, 5 } };
            Matrix mX = new Matrix(6, 3);
            Vector vY = new Vector(6);
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 3; j++)
                    mX[i, j] = adX[i, j];
                vY[i] = 3 + 2 * adX[i, 0] - adX[i, 1];
            }
            RegresionResult oResult = Regressor.Regress(vY, mX, 1e-9);
            // The exact fit gives coefficients 2 and -1, and the constant column gets 0. Intercept
            // is expected to equal the mean of Y rather than the 3 of the formula.
            AssertNear(new[] { 2.0, -1.0, 0.0 }, oResult.Parameters, 1e-9);
            Assert.Equal(vY.Avg, oResult.Intercept, 12);
            Assert.True(oResult.Residual.Abs < 1e-9);
            Assert.Equal(1.0, oResult.R2Adj, 9);
            Assert.Equal(RegresionResult.RegressionType.Liear, oResult.ThisRegressionType);

            // Refused: a Y whose length differs from the row count, a four-row design for three
            // regressors, and a freshly built six-element Y.
            Assert.Throws<MathException>(() => Regressor.Regress(V(1, 2, 3), mX, 1e-9));
            Assert.Throws<MathException>(() => Regressor.Regress(V(1, 2, 3, 4), M(4, 3, 1, 2, 3, 2, 1, 0, 4, 4, 1, 0, 5, 2), 1e-9));
            Assert.Throws<MathException>(() => Regressor.Regress(new Vector(6), mX, 1e-9));
        }

        /// <summary>
        /// Quadratic bowl whose minimum value 3 lies at (1,-2).
        /// </summary>
        private static double Bowl(VectorR vX) { return (vX[0] - 1) * (vX[0] - 1) + 10 * (vX[1] + 2) * (vX[1] + 2) + 3; }

        [Fact]
        public void Minimizers_FindTheMinimum_AndCheckTheirArguments()
        {
            // Brent searches from the origin along (1,0), so it can only reach (1,0), the lowest
            // point of the bowl on that line. A single Step is expected to finish the search.
            MinimizerBrent oBrent = new MinimizerBrent(Bowl, new VectorR(2, 0.0), V(1, 0), 1e-8, 1e-10, 0.5);
            Assert.True(oBrent.Step());
            AssertNear(new[] { 1.0, 0.0 }, oBrent.MinX, 1e-5);

            MinimizerNelderMead oSimplex = new MinimizerNelderMead(Bowl, new VectorR(2, 0.0), 0.5, 1e-12, 1e-14);
            // Steps until Step returns true; the iteration cap makes a run that never converges
            // fail the assertion instead of hanging.
            for (int i = 0; i < 1000 && !oSimplex.Step(); i++) { }
            AssertNear(new[] { 1.0, -2.0 }, oSimplex.MinX, 1e-4);
            Assert.Equal(3.0, oSimplex.MinY, 6);

            MinimizerPowell oPowell = new MinimizerPowell(Bowl, new VectorR(2, 0.0), 1e-10, 1e-12, 1e-11, 1e-9, 1e-8, 1e-10, 0.5);
            for (int i = 0; i < 100 && !oPowell.Step(); i++) { }
            AssertNear(new[] { 1.0, -2.0 }, oPowell.MinX, 1e-4);
            Assert.Equal(3.0, Bowl(oPowell.MinX), 6);

            // Refused: a null function, a zero direction, a zero last argument, a one-dimensional
            // start for Nelder-Mead, a zero Nelder-Mead step, and a Powell call that differs from
            // the working one only in its fifth argument, 1e-13 in place of 1e-11.
            Assert.Throws<Exception>(() => new MinimizerBrent(null, new VectorR(2, 0.0), V(1, 0), 1e-8, 1e-10, 0.5));
            Assert.Throws<Exception>(() => new MinimizerBrent(Bowl, new VectorR(2, 0.0), V(0, 0), 1e-8, 1e-10, 0.5));
            Assert.Throws<Exception>(() => new MinimizerBrent(Bowl, new VectorR(2, 0.0), V(1, 0), 1e-8, 1e-10, 0.0));
            Assert.Throws<Exception>(() => new MinimizerNelderMead(Bowl, new VectorR(1, 0.0), 0.5, 1e-12, 1e-14));
            Assert.Throws<Exception>(() => new MinimizerNelderMead(Bowl, new VectorR(2, 0.0), 0.0, 1e-12, 1e-14));
            Assert.Throws<Exception>(() => new MinimizerPowell(Bowl, new VectorR(2, 0.0), 1e-10, 1e-12, 1e-13, 1e-9, 1e-8, 1e-10, 0.5));
        }

        [Fact]
        public void NeuralNetFeedFwd_ThouhgtPulseFollowsTanhSNeurons()
        {
            // Two inputs, a first level of two neurons and an output level of one neuron. With one
            // weight per input each neuron reads, that makes 2*2 + 1*2 = 6 parameters.
            NeuralNetFeedFwd oNet = new NeuralNetFeedFwd(Neuron.NeuronTypeEnum.TanhS, 2, new[] { 2, 1 });
            Assert.Equal(2, oNet.NumLevels);
            Assert.Equal(6, oNet.NumParameters);
            // Parameters go in level by level and neuron by neuron: (0.5,-1) and (2,0.25) for the
            // first level, (1.5,-0.75) for the output.
            oNet.SetParameters(V(0.5, -1, 2, 0.25, 1.5, -0.75));
            Assert.Equal(new[] { 0.5, -1, 2, 0.25, 1.5, -0.75 }, oNet.GetParameters().InternalArray);

            // TanhS maps tanh into the range 0 to 1, and the expected output is recomputed by hand
            // from the same weights.
            Func<double, double> TanhS = dX => 0.5 * System.Math.Tanh(dX) + 0.5;
            double dH0 = TanhS(0.5 * 0.3 - 1 * -0.6), dH1 = TanhS(2 * 0.3 + 0.25 * -0.6);
            Vector vOut = oNet.ThouhgtPulse(V(0.3, -0.6));
            Assert.Equal(1, vOut.Dim);
            Assert.Equal(TanhS(1.5 * dH0 - 0.75 * dH1), vOut[0], 12);
            // Synapse 1 of the output neuron holds the very neuron object found at level 0, index
            // 1.
            Assert.Same(oNet[0, 1], oNet[1, 0].GetSynapseNeuron(1));

            // Refused: a parameter vector of the wrong length, an input of the wrong length, zero
            // inputs and no levels.
            Assert.Throws<Exception>(() => oNet.SetParameters(V(1, 2)));
            Assert.Throws<Exception>(() => oNet.ThouhgtPulse(V(1, 2, 3)));
            Assert.Throws<Exception>(() => new NeuralNetFeedFwd(Neuron.NeuronTypeEnum.TanhS, 0, new[] { 1 }));
            Assert.Throws<Exception>(() => new NeuralNetFeedFwd(Neuron.NeuronTypeEnum.TanhS, 2, new int[0]));
        }

        [Fact]
        public void MathAux_IsNaN_CoversInfinities()
        {
            // IsNaN also reports infinities, but not the largest finite double.
            Assert.True(MathAux.IsNaN(double.NaN));
            Assert.True(MathAux.IsNaN(double.NegativeInfinity));
            Assert.False(MathAux.IsNaN(double.MaxValue));
        }
    }
}
