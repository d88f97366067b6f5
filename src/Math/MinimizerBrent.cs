using System;

namespace StdLib.Math
{
    /// <summary>
    /// Line minimizer along one unit direction; a single Step runs a full bracket-and-refine search
    /// and moves the point once.
    /// </summary>
    public class MinimizerBrent : Minimizer
    {
        #region constructor
        public MinimizerBrent(ObjectiveFunction oObjectiveFunction, VectorR vStartingPointX, VectorR vSearchLineV,
            double dBrentTolRel, double dBrentTolAbs, double dKickIn) : base(oObjectiveFunction, vStartingPointX)
        {
            try
            {
                if (vSearchLineV == null)
                    throw new Exception("search line direction vector is null.");
                double dAbsVal = vSearchLineV.Abs;
                if (dAbsVal == 0.0)
                    throw new Exception("search line direction vector absolute length is zero.");
                if(dBrentTolRel <= 0.0)
                    throw new Exception("BrentTolRel parameter is not positive.");
                if (dBrentTolAbs <= 0.0)
                    throw new Exception("BrentTolAbs parameter is not positive.");
                // A zero kick-in would make both starting bracket points 0.0, since Brent sets A =
                // 0 and B = kick-in.
                if (dKickIn == 0.0)
                    throw new Exception("KickIn parameter is zero.");
                //N.B. limitation of dBrentTolAbs and dKickIn signs are for optimization convenience
                m_vSearchLineV = vSearchLineV / dAbsVal;
                m_dBrentTolRel = dBrentTolRel;
                m_dBrentTolAbs = dBrentTolAbs;
                m_dKickIn = dKickIn;
            }
            catch (Exception e)
            {
                // Only the message is carried over; the inner exception is not attached.
                throw new Exception("Error in MinimizerBrent constructor: " + e.Message);
            }
        }
        #endregion
        
        #region data

        protected VectorR m_vSearchLineV;
        public VectorR SearchLineV { get { return m_vSearchLineV; } }
        /// <summary>
        /// Shared cap: Brent keeps counting from the total Bracket returns, so bracketing and
        /// refinement together stay under 200 evaluations.
        /// </summary>
        protected const int mc_iMaxNumObjFunEval = 200;
        /// <summary>
        /// Parabolic extrapolation may land at most 100 times the current B-to-X step past B.
        /// </summary>
        protected const double mc_dMagStepLim = 100.0;
        protected const double mc_dGoldenSection = 0.38196;
        protected readonly double m_dBrentTolRel; // relative tolerance of minimization (used in brent if |m_dX - s| > 0.5*(b - a), where a, b are curr. bracketers
        protected readonly double m_dBrentTolAbs; // absolute tolerance of minimization
        protected readonly double m_dKickIn; // magnitude of initial minimization proposal in line direction. Magnetude is from pos 0.0, sign is defined by the m_vSearchLineV
        // the following are brackets and similar for parabola fitting (golden section). See Numerical recepies in C, second edition 1992, p 400
        private double m_dA;
        private double m_dB;
        /// <summary>
        /// An offset along m_vSearchLineV from m_vMinX, not an absolute coordinate.
        /// </summary>
        protected double m_dX; // the estimated minimum location: a <= m_dX <= b the bracketers

        #endregion
        #region private methods

        private double F(double dX)
        {
            // m_vMinX stays fixed during Bracket and Brent, so every offset is relative to the
            // start of the line search.
            return m_oObjectiveFunction(m_vMinX + dX * m_vSearchLineV);
        }

        /// <summary>
        /// Returns the number of objective evaluations, starting at 3 for the first three. On exit
        /// m_dA &lt;= m_dB, m_dX is the middle point with the lowest known value, and m_dMinY =
        /// F(m_dX).
        /// </summary>
        private int Bracket() // see Numerical recepies in C, second edition 1992, pp 402-403
        {
            double dF_U;
            double dF_A = F(m_dA);
            double dF_B = F(m_dB);
            if (dF_B > dF_A) // bring minimum towards center
            {
                // m_dX is scratch here: first a position, then a function value. It is overwritten
                // right after the swap.
                m_dX = m_dA;
                m_dA = m_dB;
                m_dB = m_dX;
                m_dX = dF_A;
                dF_A = dF_B;
                dF_B = m_dX;
            }

            double dRatioLim = 1.61804; // magic number for the optimal jump
            // Golden-ratio step past B: with A = 0 and B = 1 the first guess is X = 2.61804.
            m_dX = m_dB + dRatioLim * (m_dB - m_dA);
            m_dMinY = F(m_dX);

            int iNumIters = 3;
            while (true)
            {
                // B is no higher than either neighbour, so the minimum is bracketed; X is made the
                // middle point, as the rest of the class expects.
                if (dF_B <= m_dMinY)
                {
                    double dTemp = m_dX;
                    m_dX = m_dB;
                    m_dB = dTemp;
                    m_dMinY = dF_B;
                    break;
                }

                if (iNumIters >= mc_iMaxNumObjFunEval)
                    throw new Exception("Error: " + "exceded maximum allowed number of objective function evaluations " + "in bracketing (of Brent) minimization procedure.");

                double dU_limit = m_dB + mc_dMagStepLim * (m_dX - m_dB); // first asserted magnitude
                double dR = (m_dA - m_dB) * (m_dMinY - dF_B);
                double dQ = (m_dX - m_dB) * (dF_A - dF_B);
                double dQMinusR = dQ - dR; // sign bit check for parabola fit
                // A near-zero Q - R means a degenerate parabola; jump to the step limit instead of
                // dividing by it.
                double dU = System.Math.Abs(dQMinusR) < m_dBrentTolAbs ? dU_limit : // in case of horizontal line direction; avoid division by zero
                    (
                    (m_dX + m_dB) * dQ - (m_dA + m_dB) * dR // numerator
                    ) / (2.0 * dQMinusR); // --- final u on the parabola

                // Parabolic point lies strictly between B and X.
                if ((m_dB - dU) * (dU - m_dX) > 0.0)
                {
                    dF_U = F(dU);
                    ++iNumIters;
                    if (dF_U < m_dMinY)
                    {
                        // Bracket is (B, u, X); re-labelled so that X holds the middle point.
                        m_dA = m_dB;
                        m_dB = m_dX;
                        m_dX = dU;
                        m_dMinY = dF_U;
                        break;
                    }
                    if (dF_U > dF_B)
                    {
                        // Bracket is (A, B, u); B moves into the middle slot X.
                        m_dX = m_dB;
                        m_dB = dU;
                        m_dMinY = dF_B;
                        break;
                    }
                    if (iNumIters >= mc_iMaxNumObjFunEval)
                        throw new Exception("Error: " + "exceded maximum allowed number of objective function evaluations " + "in bracketing (of Brent) minimization procedure.");
                    // The parabola was of no use here; take a default golden-ratio step past X.
                    dU = m_dX + dRatioLim * (m_dX - m_dB);
                    dF_U = F(dU);
                    ++iNumIters;
                }
                else if ((m_dX - dU) * (dU - dU_limit) > 0.0)
                {
                    dF_U = F(dU);
                    ++iNumIters;
                    if (dF_U < m_dMinY)
                    {
                        // Checked before the extra evaluation below so the cap is not exceeded.
                        if (iNumIters >= mc_iMaxNumObjFunEval)
                            throw new Exception("Error: " + "exceded maximum allowed number of objective function evaluations " + "in bracketing (of Brent) minimization procedure.");
                        m_dB = m_dX;
                        m_dX = dU;
                        dU += dRatioLim * (m_dX - m_dB);
                        dF_B = m_dMinY;
                        m_dMinY = dF_U;
                        dF_U = F(dU);
                        ++iNumIters;
                    }
                }
                else if ((dU - dU_limit) * (dU_limit - m_dX) >= 0.0)
                {
                    // Parabolic point reached or passed the limit, so it is clamped to the limit.
                    dU = dU_limit;
                    dF_U = F(dU);
                    ++iNumIters;
                }
                else
                {
                    // Parabola pointed back or was otherwise rejected; default golden-ratio step.
                    dU = m_dX + dRatioLim * (m_dX - m_dB);
                    dF_U = F(dU);
                    ++iNumIters;
                }
                // Shift the triple one step downhill, dropping the oldest point.
                m_dA = m_dB;
                m_dB = m_dX;
                m_dX = dU;
                dF_A = dF_B;
                dF_B = m_dMinY;
                m_dMinY = dF_U;
            }
            // A search toward negative offsets leaves A > B. Brent's width term m_dB - m_dA needs
            // A < B.
            if (m_dB < m_dA)
            {
                double dT = m_dA;
                m_dA = m_dB;
                m_dB = dT;
            }
            return iNumIters;
        }

        /// <summary>
        /// Brackets from offset 0 and dKickIn, then refines. Returns the evaluation count including
        /// bracketing; the result is left in m_dX and m_dMinY.
        /// </summary>
        protected int Brent(double dKickIn)
        {
            // See Numerical recepies in C, second edition 1992, pp 401-405

            m_dA = 0.0;
            m_dB = dKickIn;
            int iNumIters = Bracket(); // update the brackets and (maybe) the best min
            double dV = m_dX;
            double dW = m_dX;
            double dF_V = m_dMinY;
            double dF_W = m_dMinY; // let them all be the same at the beginning	
            double dE = 0.0; double dD = 0.0;

            double dTol;
            double dMid; // not to be modified
            while (true)
            {
                dMid = (m_dA + m_dB) / 2.0;
                dTol = m_dBrentTolRel * System.Math.Abs(m_dX) + m_dBrentTolAbs;
                // Stops when X is within 2*tol - (B - A)/2 of the midpoint. With tolRel 1e-4,
                // tolAbs 1e-8 and X = 2, tol is about 2.0001e-4.
                if (System.Math.Abs(m_dX - dMid) + 0.5 * (m_dB - m_dA) <= 2.0 * dTol)
                    return iNumIters; // if the brackets are tight enough
                if (iNumIters >= mc_iMaxNumObjFunEval) // ... or exceeded numer of iterations
                    throw new Exception("Error: " + "exceded maximum allowed number of objective function evaluations " + "in Brent minimization procedure.");
                double dU;
                // The previous-but-one step starts at 0, so the first pass is always a
                // golden-section step.
                if (System.Math.Abs(dE) > dTol)
                {
                    double dQ; // to be modified
                    double dR = (dW - m_dX) * (dF_V - m_dMinY);
                    dQ = (dV - m_dX) * (dF_W - m_dMinY);
                    double dP = (dV - m_dX) * dQ - (dW - m_dX) * dR;
                    dQ = 2.0 * (dQ - dR);
                    // q made positive so the bounds tests below can compare p against q times
                    // distances.
                    if (dQ < 0.0) { dQ = -dQ; dP = -dP; }
                    dR = dE; dE = dD; // dR is temporary
                    // Reject the parabola if its step is not under half the step before last, or
                    // if it would land outside (A, B). This forces the steps to shrink.
                    if (System.Math.Abs(dP) >= System.Math.Abs(0.5 * dQ * dR) || dP <= dQ * (m_dA - m_dX) || dP > dQ * (m_dB - m_dX))
                    {
                        // if not alowed for parabola fit, take the larger side
                        dE = (m_dX >= dMid ? m_dA : m_dB) - m_dX;
                        dD = mc_dGoldenSection * dE;
                    }
                    else // allowed, so take the parabola level
                    {
                        dD = dP / dQ;
                        double dU_parabola = m_dX + dD;
                        // Never evaluate within 2*tol of a bracket end; step tol toward the
                        // midpoint instead.
                        if (dU_parabola - m_dA < 2.0 * dTol || m_dB - dU_parabola < 2.0 * dTol) // for f not too steep
                            dD = dMid > m_dX ? dTol : -dTol;
                    }
                }
                else
                {
                    dE = (m_dX > dMid ? m_dA : m_dB) - m_dX;
                    dD = mc_dGoldenSection * dE;
                }
                dU = m_dX;
                // Steps shorter than tol are raised to tol. A zero step goes -tol.
                dU += System.Math.Abs(dD) < dTol ? (dD > 0.0 ? dTol : -dTol) : dD;
                double dF_U = F(dU);
                ++iNumIters;
                // New best: the old X becomes the bracket end on the far side of u, and the
                // history shifts (v <- w <- x).
                if (dF_U <= m_dMinY)
                {
                    if (dU >= m_dX)
                        m_dA = m_dX;
                    else
                        m_dB = m_dX;
                    dV = dW;
                    dW = m_dX;
                    m_dX = dU;
                    dF_V = dF_W;
                    dF_W = m_dMinY;
                    m_dMinY = dF_U;
                }
                else
                {
                    // u is worse: it becomes the new bracket end on its side.
                    if (dU < m_dX)
                        m_dA = dU;
                    else
                        m_dB = dU;
                    // Keep w and v as the second and third best points for the next parabola.
                    if (dF_U <= dF_W || dW == m_dX)
                    {
                        dV = dW;
                        dW = dU;
                        dF_V = dF_W;
                        dF_W = dF_U;
                    }
                    else if (dF_U <= dF_V || dV == m_dX || dV == dW)
                    {
                        dV = dU;
                        dF_V = dF_U;
                    }
                }
            }
        }
        #endregion
        #region public methods
        public override bool Step()
        {
            // call Brent minimization algorithm on the search line direction
            // perform minimization step based on the deduced minimum location m_dX
            Brent(m_dKickIn);
            // Must follow Brent: m_dX is relative to m_vMinX as it was during the search.
            m_vMinX = m_vMinX + m_dX * m_vSearchLineV;
            return true; // line-search is aimed at completion after one "Step" always
        }
        #endregion
    }
}
