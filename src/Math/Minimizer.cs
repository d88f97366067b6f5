/*
 * Base for iterative minimisers of a function of a vector. The constructor checks the objective
 * and the start point, builds its own VectorR from the start, evaluates the objective there once,
 * and records that pair as the current best. Subclasses then move that best point through repeated
 * Step calls, and MinX, MinY and DimX read the current state.
 */
namespace StdLib.Math
{
    /// <summary>
    /// abstract class with two constructors for different obj function type. step is the iterative process trigger.
    /// </summary>
    public abstract class Minimizer
    {
                #region Properties

                /// <summary>
                /// Set once in the constructor and non-null from then on.
                /// </summary>
                protected readonly ObjectiveFunction m_oObjectiveFunction;
                /// <summary>
                /// Current best point; DimX reads its length, so it must stay non-null.
                /// </summary>
                protected VectorR m_vMinX;
                protected double m_dMinY;

                #endregion

                #region Tunning Constants

                /// <summary>
                /// Accepted start dimensions run from 1 to 100000 inclusive.
                /// </summary>
                private const int m_iMaxDimX = 100000;      // to filter out accidental zero or negative input and count suspicious big numbers

                #endregion

                #region Delegates

                public delegate double ObjectiveFunction(VectorR vX);
                public delegate double ObjectiveFunctionG(VectorR vX,Vector vG);

                #endregion

                #region Constructors

                protected Minimizer(ObjectiveFunction oObjectiveFunction, VectorR vStartingPointX)
                {
                        // sanity checks
                        try
                        {
                                if (oObjectiveFunction == null) { throw new System.Exception("Objective function is null."); }
                                if (vStartingPointX == null) { throw new System.Exception("Starting point is null."); }
                                // The null checks run first, so Dim is only read on an actual
                                // vector.
                                if (vStartingPointX.Dim <= 0 || vStartingPointX.Dim > m_iMaxDimX) { throw new System.Exception("Invalid dimension of the starting point for minimized function."); }

                                // end of Sanity checks
                                m_oObjectiveFunction = oObjectiveFunction;
                                m_vMinX = new VectorR(vStartingPointX);
                                // This single evaluation makes MinY match MinX before any Step
                                // runs.
                                m_dMinY = m_oObjectiveFunction(m_vMinX);
                        }
                        catch (System.Exception e)
                        {
                                // Every failure above, including one thrown by the objective
                                // itself, comes out as a plain Exception whose text carries only
                                // the inner message.
                                throw new System.Exception("Error in Minimizer constructor: " + e.Message);
                        }
                }

                #endregion Constructors
                
                #region Public Methods
                
                public VectorR MinX { get { return m_vMinX; } }
                public double MinY { get { return m_dMinY; } }
                public int DimX { get { return m_vMinX.Dim; } }

                // iterative process trigger
                public abstract bool Step();

                #endregion
    }
}
