using System;

namespace StdLib.Math
{
    /// <summary>
    /// Downhill simplex of DimX + 1 vertices. m_vSumP is always the sum of all vertices, updated
    /// incrementally.
    /// </summary>
    public class MinimizerNelderMead : Minimizer
    {
        private readonly double m_dTolFRel;
        private readonly double m_dTolFAbs;
        public MinimizerNelderMead(ObjectiveFunction oObjectiveFunction, VectorR vStartingPointX,
            double dSimplexEdgeLen, double dTolFRel, double dTolFAbs) : base(oObjectiveFunction, vStartingPointX)
        {
            try
            {
                if (DimX < 2)
                    throw new Exception("the optimization_space_dim < 2 is invalid for downhill-simplex minimization.");
                if (dTolFRel <= 0.0)
                    throw new Exception("the stop criteria relative tolerance for downhill-simplex minimization is not positive.");
                if (dTolFAbs <= 0.0)
                    throw new Exception("the stop criteria absolute tolerance for downhill-simplex minimization is not positive.");
                if (dSimplexEdgeLen == 0.0)
                    throw new Exception("the initial symplex edge length for downhill-simplex minimization is zero.");
                m_dTolFRel = dTolFRel;
                m_dTolFAbs = dTolFAbs;
                m_avP = new Vector[DimX + 1];
                m_vF = new Vector(DimX + 1);
                m_vSumP = new Vector(vStartingPointX);
                // The last vertex is the starting point, with m_dMinY taken as its value.
                m_avP[DimX] = new Vector(vStartingPointX);
                m_vF[DimX] = m_dMinY;
                for (int i = 0; i < DimX; ++i) // build the symplex automatically: assume lack of knowledge about local properties of the objective function topology
                {
                    m_avP[i] = new Vector(vStartingPointX);
                    m_avP[i][i] += dSimplexEdgeLen;
                    m_vF[i] = m_oObjectiveFunction(m_avP[i]);
                    // If the value barely differs from the start, the vertex is moved to the
                    // opposite side (start minus edge length, the same distance). The new value is
                    // not rechecked.
                    if (System.Math.Abs(m_vF[i] - m_vF[DimX]) < m_dTolFRel *(System.Math.Abs(m_vF[i]) + System.Math.Abs(m_vF[DimX]) + m_dTolFAbs))
                    { //in case the object function is too symmetric around the evaluated point, have it twice as far
                        m_avP[i][i] -= 2.0 * dSimplexEdgeLen;
                        m_vF[i] = m_oObjectiveFunction(m_avP[i]);
                    }
                    // m_vSumP already holds the starting vertex from its construction.
                    m_vSumP += m_avP[i];
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error in MinimizerNelderMead constructor: " + e.Message);
            }
        }
        #region data
        private Vector[] m_avP;
        private Vector m_vSumP;
        private Vector m_vF;
        #endregion
        #region private methods
        /// <summary>
        /// Tries centroid*(1 - dK) + vertex*dK, with the centroid taken over the other vertices. dK
        /// = -1 reflects, 2 expands, 0.5 contracts halfway. The vertex is replaced only if the
        /// trial is better, but the trial value is always returned. For (0,0), (1,0), (0,1) with
        /// max (0,1), dK = -1 gives (1,-1).
        /// </summary>
        private double MoveMaxVertex(int iMax, double dK) // move by dK w.r.t to 0.5 the mirrored vector
        {
            double dG = (1.0 - dK) / DimX;
            double dH = dG - dK;
            Vector vTry = (m_vSumP * dG) - (m_avP[iMax] * dH);
            double dFy = m_oObjectiveFunction(vTry);
            if (dFy < m_vF[iMax])
            {
                // Swap the old vertex out of the sum and the new one in, instead of re-summing.
                m_vSumP -= m_avP[iMax]; // temp
                m_vSumP += vTry;
                m_avP[iMax] = vTry; // the same object with currently observed point making minimum of the function
                m_vF[iMax] = dFy;
            }
            return dFy;
        }
        #endregion
        #region public methods
        /// <summary>
        /// Returns true once the value spread is within tolerance; otherwise performs one reflect,
        /// expand, contract or shrink move and returns false.
        /// </summary>
        public override bool Step()
        {
            // move smartly - mirror and expand
            int iMax = 0, iSecondMax = 1, iMin = 1;
            // init minimum and second-min internal search
            if (m_vF[0] < m_vF[1])
            {
                // Seeding from the first two vertices keeps the second-max valid even when vertex
                // 0 is the maximum.
                iMax = 1;
                iSecondMax = 0;
            }
            for (int i = 0; i < m_avP.Length; ++i)
            {
                if (m_vF[i] < m_vF[iMin])
                    iMin = i;
                if (m_vF[i] > m_vF[iMax])
                {
                    iSecondMax = iMax;
                    iMax = i; // this point (leading to the maximum value of objective function) will be moved
                }
                else if (m_vF[i] > m_vF[iSecondMax] && i != iMax)
                {
                    iSecondMax = i;
                }
            }
            // check termination criteria
            if (2.0 * (m_vF[iMax] - m_vF[iMin]) < m_dTolFRel * (System.Math.Abs(m_vF[iMin]) + System.Math.Abs(m_vF[iMax]) + m_dTolFAbs))
            { // minimization is complete
                this.m_vMinX = m_avP[iMin];
                this.m_dMinY = m_vF[iMin];
                return true;
            }
            // step-1: mirror
            double dTryF = MoveMaxVertex(iMax, -1.0);
            if (dTryF <= m_vF[iMin])
            {
                // Reflection beat the best vertex, so the reflected vertex (now at iMax) is pushed
                // twice as far from the centroid.
                MoveMaxVertex(iMax, 2.0); // step-2: expand
            }
            else if (dTryF >= m_vF[iSecondMax])
            { // step-3: we tried to go to a mirrored/elongated and worst point -
                // Saved because MoveMaxVertex may overwrite m_vF[iMax].
                double dMaxF = m_vF[iMax];
                // The contraction did not improve the worst value: shrink every vertex halfway
                // toward the best one.
                if (dMaxF <= MoveMaxVertex(iMax, 0.5)) // we assume the function has a ban-ana-skin (one local minimum) landscape within the vicinity of the simplex
                { // - hence, minimize the simplex towards its current minimum
                    m_vSumP = m_avP[iMin];
                    for (int i = 0; i < m_avP.Length; ++i)
                        if (i != iMin)
                        {
                            m_avP[i] = (m_avP[i] + m_avP[iMin]) / 2.0;
                            m_vF[i] = m_oObjectiveFunction(m_avP[i]);
                            m_vSumP += m_avP[i];
                        }
                }
            }
            // Reports the best vertex found at the start of this step, before this step's move.
            this.m_vMinX = m_avP[iMin];
            this.m_dMinY = m_vF[iMin];
            return false;
        }
        #endregion
    }
}
