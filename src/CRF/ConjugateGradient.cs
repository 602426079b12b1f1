/*
 * Minimizes fx by nonlinear conjugate gradient with a Fletcher–Reeves beta and a fixed step: a
 * move that lowers fx is kept, otherwise the step halves and the direction resets to steepest
 * descent, until the step drops below tol.
 */
using System.Linq;

namespace CRF
{
	public class ConjugateGradient
	{
		public delegate double myFuncDel(double[] x);
		public delegate double[] gradDel(double[] x);

		public static double dot(double[] a, double[] b) => a.Zip(b, (p, q) => p * q).Sum();

		public static double[] conjGradDescent(myFuncDel fx, double[] x, gradDel dfx, double tol, double step)
		{
			double[] g = dfx(x), d = new double[x.Length];
			double beta = 0, f = fx(x);
			while (step >= tol)
			{
				d = d.Zip(g, (di, gi) => beta * di - gi).ToArray();
				double[] y = x.Zip(d, (xi, di) => xi + step * di).ToArray();
				double fy = fx(y);
				if (fy < f)
				{
					double[] gy = dfx(y);
					beta = dot(gy, gy) / dot(g, g);
					(x, g, f) = (y, gy, fy);
				}
				else
					(step, beta) = (step / 2, 0);
			}
			return x;
		}
	}
}
