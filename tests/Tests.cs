/*
 * Checks that two labels with six zero parameters score 2·ln 2 on a two-fragment sketch, and that
 * training pushes the score below 1.
 */
#:package xunit.v3@3.2.2
#:project ../src
using System;
using System.Drawing;
using Sketch;
using Xunit;

public class TrainCRFTest
{
	[Fact]
	public void ScoresAndTrains()
	{
		Substroke[] sketch = { new() { new PointF(0, 0), new PointF(40, 30) }, new() { new PointF(5, 5) } };
		var trainer = new TrainCRF.TrainCRF(new[] { sketch }, new[] { new[] { 0, 1 } }, new CRF.CRF(2, true));
		Assert.Equal(2 * Math.Log(2), trainer.logLikelyhood(new double[6]), 9);
		Assert.True(trainer.logLikelyhood(trainer.train()) < 1);
	}
}
