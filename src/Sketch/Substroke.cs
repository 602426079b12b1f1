/*
 * Ordered point list for one fragment; the CRF reads its endpoints.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Sketch
{
	public class Substroke : List<PointF> { }
}
