/*
 * Builds a linear-chain CRF over stroke fragments: initGraph chains each fragment to the next,
 * calculateFeatures turns the parameters into site and pairwise scores, and infer computes log Z
 * from those scores, so call them in that order.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using Sketch;

namespace CRF
{
	public class Node
	{
		public Substroke fragment;
		public double[] siteFeatureVals;
		public ArrayList neighbors = new ArrayList(), interactionFeatureVals;
	}

	public class CRF
	{
		public int numLabels;
		public int[] trueLabels;
		public Node[] nodes;
		public double logZ;
		double[] parameters;

		public CRF(int numLabels, bool quiet)
		{
			this.numLabels = numLabels;
			// Site weights come first, then a numLabels×numLabels pair table, so 2 labels need 6
			// parameters.
			parameters = new double[numLabels * (numLabels + 1)];
		}

		public void initGraph(Substroke[] frags)
		{
			nodes = Array.ConvertAll(frags, f => new Node { fragment = f });
			for (int i = 1; i < nodes.Length; i++)
				nodes[i - 1].neighbors.Add(nodes[i]);
		}

		public double[] getParameters() => parameters;

		public double[] loadParameters(double[] p)
		{
			double[] old = parameters;
			parameters = p;
			return old;
		}

		public void calculateFeatures()
		{
			double[][] pair = parameters[numLabels..].Select(Math.Exp).Chunk(numLabels).ToArray();
			foreach (Node n in nodes)
			{
				PointF a = n.fragment[0], b = n.fragment[^1];
				// d is 1 plus the Manhattan distance between the endpoints, so a one-point
				// fragment scores 1 for every label.
				double d = 1 + Math.Abs(b.X - a.X) + Math.Abs(b.Y - a.Y);
				n.siteFeatureVals = parameters[..numLabels].Select(w => Math.Pow(d, w)).ToArray();
				n.interactionFeatureVals = ArrayList.Repeat(pair, n.neighbors.Count);
			}
		}

		// Forward pass along the chain, each α scaled to sum 1 before the next step.
		public void infer()
		{
			double[] alpha = nodes[0].siteFeatureVals;
			logZ = Math.Log(alpha.Sum());
			for (int i = 1; i < nodes.Length; i++)
			{
				double s = alpha.Sum();
				double[][] pair = (double[][])nodes[i - 1].interactionFeatureVals[0];
				alpha = nodes[i].siteFeatureVals.Select((site, b) => site * alpha.Select((x, a) => x / s * pair[a][b]).Sum()).ToArray();
				// With two labels and zero parameters every score is 1, so each node adds ln 2 and
				// two nodes give 2·ln 2.
				logZ += Math.Log(alpha.Sum());
			}
		}
	}
}
