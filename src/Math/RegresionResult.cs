/*
 * Holds the outcome of a regression: the constructor stores the type, intercept, parameter and
 * residual vectors and adjusted R-squared as given, and the getter-only properties return them.
 */
using System;

namespace StdLib.Math
{
      public class RegresionResult
      {
            public enum RegressionType { Liear };

            private RegressionType _oRegressionType;
            private double _dIntercept;
            private Vector _vParameters;
            private Vector _vResidual;
            private double _dR2Adj;

            public RegressionType ThisRegressionType { get { return _oRegressionType; } }
            public double Intercept { get { return _dIntercept; } }
            public Vector Parameters { get { return _vParameters; } }
            public Vector Residual { get { return _vResidual; } }
            public double R2Adj { get { return _dR2Adj; }  }
            /// <summary>
            /// Stores the vectors as references without checks, so null is accepted and the
            /// caller's vectors are shared.
            /// </summary>
            public RegresionResult(RegressionType oRegressionType, double dIntercept, Vector vParameters, Vector vResidual, double dR2Adj)
            {
                  _oRegressionType = oRegressionType;
                  _dIntercept = dIntercept;
                  _vParameters = vParameters;
                  _vResidual = vResidual;
                  _dR2Adj = dR2Adj;
            }
      }
}
