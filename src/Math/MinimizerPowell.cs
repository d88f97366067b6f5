/*
 * Runs Powell's direction-set minimisation on top of the line search it inherits from
 * MinimizerBrent. The constructor checks the stopping thresholds and seeds one search direction
 * per coordinate. Each Step runs a line search along every direction in turn. It then reports
 * convergence, or throws when the total move is tiny without convergence, or, when a test on an
 * extrapolated point passes, searches along the net move and swaps it in for the direction that
 * gave the largest single drop. LastStepNumEvals sums what the Brent calls of the last Step
 * returned.
 */
using System;

namespace StdLib.Math
{
        public class MinimizerPowell : MinimizerBrent
        {
                readonly double m_dAbortStepSizeThreshold;
                readonly double m_dDoneWhenChgF;
                readonly double m_dDoneWhenChgFS;
                readonly double m_dDoneWhenChgSF;
                private int m_iLastStepNumEvals;
                /// <summary>
                /// Search directions, one per dimension; Step may rotate the net displacement into
                /// the last slot.
                /// </summary>
                private Vector[] m_avV;
                public int LastStepNumEvals { get { return m_iLastStepNumEvals; } }
                public override bool Step()
                {
                        double dMinYbegin = m_dMinY;
                        double dCurY = m_dMinY;
                        VectorR vCurX = new VectorR(m_vMinX);
                        // Reset at the start of each Step; it sums the Brent return values, and
                        // the extrapolation evaluation below is not added to it.
                        m_iLastStepNumEvals = 0;
                        int iBiggestDecreaseV = 0;
                        double dBiggestDecreaseY = 0;

                        // minimize along each direction and find the best direction
                        for (int q = 0; q < DimX; q++)
                        {
                                // Brent works on the shared field m_vSearchLineV, so that field
                                // must be set before each call; afterwards m_dX times that
                                // direction is the move applied to m_vMinX.
                                m_vSearchLineV = m_avV[q];
                                m_iLastStepNumEvals += Brent(1.0);
                                m_vMinX += m_dX * m_vSearchLineV;
                                // dCurY still holds the value from before this line search, so the
                                // difference is this direction's decrease; the strict comparison
                                // keeps the earliest direction on ties.
                                if (dBiggestDecreaseY < (dCurY - m_dMinY))
                                {
                                        dBiggestDecreaseY = dCurY - m_dMinY;
                                        iBiggestDecreaseV = q;
                                }
                                dCurY = m_dMinY;
                        }

                        // step done return true therefore done
                        Vector vPr = m_vMinX - vCurX;
                        // Net displacement over the whole sweep, used both by the stopping tests
                        // and as the candidate new direction.
                        double dPrAbs = vPr.Abs;
                        double dChgF = dMinYbegin - dCurY;
                        // Converged when the drop is below DoneWhenChgF, or below the looser
                        // DoneWhenChgFS while the move is also shorter than DoneWhenChgSF; e.g.
                        // start 10 and end 9.9999 give a drop of 1e-4, which ends the search when
                        // DoneWhenChgF is 1e-3.
                        if (dChgF < m_dDoneWhenChgF || (dChgF < m_dDoneWhenChgFS && dPrAbs < m_dDoneWhenChgSF))
                        {
                                return (true);
                        }

                        // if moving get to a tiny step abort
                        if (dPrAbs < m_dAbortStepSizeThreshold)
                        {
                                // Reached only when the drop is at least DoneWhenChgFS: the
                                // constructor keeps DoneWhenChgSF above this threshold, so any
                                // shorter move with a smaller drop has already returned true
                                // above.
                                throw new Exception("Error in MinimizerPowell.Step: step size of the directional-Powell's method is too short while no minimum was reached.");
                        }

                        // found the global direction and return false
                        double dExtrapolatedY = m_oObjectiveFunction(m_vMinX + vPr);
                        double dDE2 = dMinYbegin - dExtrapolatedY;
                        double dDE1 = dChgF - dBiggestDecreaseY;
                        // Adopts the displacement only when the extrapolated value is below the
                        // starting value and the inequality holds that weighs the total drop, the
                        // extrapolated value and the largest single-direction drop; otherwise the
                        // direction set stays unchanged.
                        if (0 < dDE2 && 2 * (dChgF + dExtrapolatedY - dCurY) * dDE1 * dDE1 < dDE2 * dDE2 * dBiggestDecreaseY)
                        {
                                m_vSearchLineV = vPr;
                                m_iLastStepNumEvals += Brent(1.0);
                                m_vMinX += m_dX * m_vSearchLineV;
                                // Removes the direction with the largest decrease by overwriting
                                // it with the last one, then stores the displacement last; with
                                // three directions and index 0 largest, [v0, v1, v2] becomes [v2,
                                // v1, displacement].
                                m_avV[iBiggestDecreaseV] = m_avV[m_avV.Length - 1];
                                m_avV[m_avV.Length - 1] = vPr;
                        }
                        return (false);
                }
                        public MinimizerPowell(
                                                ObjectiveFunction oObjectiveFunction,
                                                VectorR vStartingPointX,
                                                double dAbortStepSizeThreshold,
                                                double dDoneWhenChgF,
                                                double dDoneWhenChgFS,
                                                double dDoneWhenChgSF,
                                                double dBrentTolRel,
                                                double dBrentTolAbs,
                                                double dKickIn)
                                : base(      oObjectiveFunction,
                                                vStartingPointX,
                                                new VectorR(vStartingPointX.Dim, 1.0),
                                                dBrentTolRel,
                                                dBrentTolAbs,
                                                dKickIn)
                {
                        // Only the Powell-specific thresholds are checked here; the objective and
                        // the start point pass through Minimizer's constructor, which is the only
                        // one that class has.
                        try
                        {
                                if (dAbortStepSizeThreshold <= 0) { throw new Exception("AbortStepSizeThreshold parameter is not positive."); }
                                if (dDoneWhenChgF <= 0) { throw new Exception("DoneWhenChgF parameter is not positive."); }
                                if (dDoneWhenChgFS < dDoneWhenChgF) { throw new Exception("DoneWhenChgFS parameter is less than DoneWhenChgF."); }
                                if (dDoneWhenChgSF <= dAbortStepSizeThreshold) { throw new Exception("DoneWhenChgSF parameter is not greater than AbortStepSizeThreshold."); }
                                if (vStartingPointX.Dim < 2) { throw new Exception("optimized space dimension < 2"); }
                                m_dAbortStepSizeThreshold = dAbortStepSizeThreshold;
                                m_dDoneWhenChgF = dDoneWhenChgF;
                                m_dDoneWhenChgFS = dDoneWhenChgFS;
                                m_dDoneWhenChgSF = dDoneWhenChgSF;
                                m_avV = new Vector[vStartingPointX.Dim];
                                for (int q = 0; q < vStartingPointX.Dim; q++)
                                {
                                        m_avV[q] = new Vector(vStartingPointX.Dim);
                                        // Sets coordinate q of direction q to dKickIn, so the
                                        // first sweep searches along each coordinate in turn at
                                        // that scale.
                                        m_avV[q][q] = dKickIn;
                                        //kicked up search lines config.
                                }
                                // Before any Step this reports one evaluation, the same count as
                                // the objective call Minimizer's constructor made at the start
                                // point.
                                m_iLastStepNumEvals = 1;
                        }
                        catch (Exception e)
                        {
                                throw new Exception("Error in MinimizerPowell constructor: " + e.Message);
                        }
                }       
        }
}
