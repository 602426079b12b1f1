/*
 * Fits one shared parameter vector for a CRF over several labeled sets of substrokes. The
 * constructor builds one CRF per set, copying the template's label count and parameters and
 * storing that set's true labels. train hands the negated, regularized log-likelihood and its
 * numeric gradient to ConjugateGradient. Each evaluation loads trial parameters into every CRF,
 * recomputes features and inference, then restores the previous parameters.
 */
using System;
using CRF;

using Sketch;

namespace TrainCRF
{
    public partial class TrainCRF
    {
        private CRF.CRF[] trainCRF;

		public TrainCRF(Substroke[][] inFrags, int[][] inLabels, CRF.CRF inCRF)
		{
			this.trainCRF = new CRF.CRF[inFrags.Length];
			bool flag = false;
			Console.WriteLine("{0} files total", inFrags.Length);
			Console.WriteLine();
			for (int i = 0; i < inFrags.Length; i++)
			{
				Console.WriteLine("Starting initialization of {0}th CRF", i);
				// Only the first CRF is built with false; every later one gets true.
				trainCRF[i] = new CRF.CRF(inCRF.numLabels, flag);
				flag = true;
				trainCRF[i].initGraph(inFrags[i]);
				trainCRF[i].loadParameters(inCRF.getParameters());
				trainCRF[i].trueLabels = inLabels[i];
			}
		}

        public double[] train()
        {
            ConjugateGradient.myFuncDel fx = new ConjugateGradient.myFuncDel(logLikelyhood);
			ConjugateGradient.gradDel dfx = new ConjugateGradient.gradDel(gradient);

			Console.WriteLine("Prepare for the Descent!");

            // Starts from the first CRF's parameters, which were loaded from the template.
            return ConjugateGradient.conjGradDescent(fx,trainCRF[0].getParameters(),dfx,1e-6,0.01);
        }


        public double logLikelyhood(double[] parameters)
		{
			double result = 0.0;
			for (int i = 0; i < trainCRF.Length; i++)
			{
				double[] origParameters = trainCRF[i].loadParameters(parameters);
                
				trainCRF[i].calculateFeatures();

				trainCRF[i].infer();
				for (int j = 0; j < trainCRF[i].nodes.Length; j++)
				{
					result += Math.Log(trainCRF[i].nodes[j].siteFeatureVals[trainCRF[i].trueLabels[j]]);
					
					// Starting k at j + 1 counts each neighboring pair once.
					for (int k = j + 1; k < trainCRF[i].nodes.Length; k++)
					{
						if (trainCRF[i].nodes[j].neighbors.Contains(trainCRF[i].nodes[k]))
						{
							int ind = trainCRF[i].nodes[j].neighbors.IndexOf(trainCRF[i].nodes[k]);
							double[][] pairwiseFactor = (double[][])trainCRF[i].nodes[j].interactionFeatureVals[ind]; 
							result += Math.Log(pairwiseFactor[trainCRF[i].trueLabels[j]][trainCRF[i].trueLabels[k]]);
						}
					}
				}
				// Subtracting logZ turns the summed log factors into the log probability of the
				// true labeling.
				result -= trainCRF[i].logZ;
				// loadParameters returned the earlier parameters, so this undoes the trial load.
				trainCRF[i].loadParameters(origParameters);
			} 
			//regularization
			result -= ConjugateGradient.dot(parameters,parameters)/2.0;

			// The sign is flipped, so lower values mean a better fit.
			return -result;
		}

		// Forward differences on a clone: the CRFs share the array they were handed.
		public double[] gradient(double[] parameters)
		{
			double f = logLikelyhood(parameters);
			double[] p = (double[])parameters.Clone(), g = new double[p.Length];
			for (int i = 0; i < p.Length; i++)
			{
				p[i] += 1e-6;
				// Every component needs a full likelihood pass over all CRFs, so one gradient
				// costs p.Length + 1 passes.
				g[i] = (logLikelyhood(p) - f) / 1e-6;
				// Copying back the original value avoids the rounding drift of subtracting the
				// step again.
				p[i] = parameters[i];
			}
			return g;
		}
    }
}
