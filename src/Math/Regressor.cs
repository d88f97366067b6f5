using System;
using System.Collections;

namespace StdLib.Math
{



public class Regressor
{
	#region Constants
	private const int _iLimNumExplanatVar = 10;			//at most this number of independant explanatory variables is accepted by Regress()
	private const double _dMinVarianceDepVariable = 0.001; //anything smaller will be considered as not explained by statistical variance
	private const double _dMinRelVarianceExplanatVariable = 0.00001; //anything smaller will be considered as not a true explanatory variable
	#endregion

	#region Methods
	public static RegresionResult Regress(Vector vDepVar, Matrix mExplanatVar, double dMinAbsDetToInvert)
	{
		try
		{
			if(mExplanatVar.Dim2 > _iLimNumExplanatVar) throw new MathException("invalid number of explanatory variables in request.",MathException.ExceptionTypes.InputParam);
			if(mExplanatVar.Dim1 != vDepVar.Dim) throw new MathException("number of sample points differ between explanatory and dependant data.",MathException.ExceptionTypes.InputParam);
			// Samples minus variables minus one for the mean, e.g. 12 samples and 3 variables give
			// 8. Zero leaves nothing to measure error, so it is rejected too.
			int iDeg = mExplanatVar.Dim1 - (mExplanatVar.Dim2+1); // degree of freedom is number of independant sample min 1 minus dim of independand explanatory
			if(iDeg < 0) throw new MathException("number of sample points is too low to determine explanatory variables.",MathException.ExceptionTypes.InputParam);
			if(iDeg == 0) throw new MathException("number of sample points is such as to determine explanatory variables deterministically.",MathException.ExceptionTypes.InputParam);

			double dAvgDepVar = vDepVar.Avg;
			Vector vDepVarDeAvg = vDepVar.RemoveAvg();
			double dTmp1 = vDepVarDeAvg.Abs;
			// The limit grows with the square root of the sample count, so it tracks typical
			// per-sample deviation.
			if(dTmp1 < _dMinVarianceDepVariable*System.Math.Sqrt(vDepVarDeAvg.Dim))
				throw new MathException("insufficient variance of dependant variable.",MathException.ExceptionTypes.InputParam);

			mExplanatVar = new Matrix(mExplanatVar);
			// Explanatory columns are judged against the dependent variable's spread. One varying
			// less than 1e-5 of it is dropped.
			dTmp1 *= _dMinRelVarianceExplanatVariable;
			ArrayList alRemovedColIndexes = new ArrayList(); // to be filled with removed columns corresp. to unvarying explanatory factors
			for(int i=0; i<mExplanatVar.Dim2; i++)
			{
				Vector vi = mExplanatVar.GetColumn(i).RemoveAvg();
				if(vi.Abs < dTmp1*System.Math.Sqrt(vDepVarDeAvg.Dim))
				{	// explanatory variable [i] has no sufficient variation: current column [i] is removed
					alRemovedColIndexes.Add(i);
					if(mExplanatVar.Dim2 > 1)
					{
						// The decrement offsets the loop increment, so the column that shifts into
						// slot i is examined next.
						mExplanatVar = mExplanatVar.RemoveColumn(i--);// reset [i] to current value as incremented when this column removed
					}
					else
					{
						mExplanatVar = null;
						break;
					}
					continue;
				}
				mExplanatVar.InitColumn(i,vi); // initialize the de-averaged varying i-th explanatory variable 
			}

			Vector vW; // output result vector of explanatory var weight coefficients
			Vector vErr = vDepVarDeAvg; // initially initialize the output error measure as the dependant variable itself => then substr the effect of expl vars
			if(mExplanatVar != null)
			{
				Vector vYX = vDepVarDeAvg*mExplanatVar; 
				// All data is de-averaged, so no intercept column is needed. The dependent average
				// is returned separately.
				vW = (~mExplanatVar * mExplanatVar).Invert(dMinAbsDetToInvert) * vYX;

				vErr = vErr - mExplanatVar * vW;
				// Recorded indexes refer to the shrinking matrix, so they are reinserted in
				// reverse. E.g. with columns 1 and 2 of 0..3 removed, the list is 1,1, giving
				// [w0,0,0,w3].
				for(int i=alRemovedColIndexes.Count-1; i>=0; i--) 
					vW.InsertElement((int)alRemovedColIndexes[i],0);	// restore zero explanatory weights that corresponds to original constant explanatory variables
			}
			else
			{
				// Reaching here means every column was removed, so the count equals the original
				// column count.
				vW = new Vector(alRemovedColIndexes.Count);
				vW.Init(0);
			}

			double dRSQ = 1 - vErr.Abs2/vDepVarDeAvg.Abs2; // R square measure of goodness of the regression fit
			// Adjusted R², e.g. R²=0.9, 3 weights, 8 degrees gives 0.9-0.1*3/8 = 0.8625. The
			// weight count includes removed zero-weight columns.
			dRSQ = dRSQ - (1-dRSQ)*vW.Dim/iDeg; // modify R square to adjust to the count of the explanatory vars and of the sample number

			return new RegresionResult(RegresionResult.RegressionType.Liear,dAvgDepVar,vW,vErr,dRSQ);
		}
		catch(MathException E)
		{
			throw new MathException("Math.Regression Error: ",E);
		}
	}

	#endregion
}
}
