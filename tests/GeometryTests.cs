using Mineria.Data;
using UnityEngine;
using Xunit;

public class GeometryTests
{
	[Fact]
	public void RectangleClipsASegmentAndTellsWhichLinesCrossIt()
	{
		var box = new Rectangle(0, 0, 10, 10);
		SegmentF through = box.GetIntersectSegment(new SegmentF(new PointF(-5, 5), new PointF(15, 5)));
		Assert.Equal((0f, 5f, 10f, 5f), (through.P1.X, through.P1.Y, through.P2.X, through.P2.Y));
		SegmentF half = box.GetIntersectSegment(new SegmentF(new PointF(5, 5), new PointF(5, 20)));
		Assert.Equal((5f, 5f, 5f, 10f), (half.P1.X, half.P1.Y, half.P2.X, half.P2.Y));
		Assert.Null(box.GetIntersectSegment(new SegmentF(new PointF(-5, -5), new PointF(-1, 20))));
		Assert.True(box.IntersectsLine(-5, -5, 15, 15));
		Assert.False(box.IntersectsLine(-5, 12, 12, 30));
		Assert.True(box.Contains(new Point(0, 0)));
		Assert.False(box.Contains(new Point(10, 5)));
	}

	[Fact]
	public void RectangleContainsItselfAndInnerRectanglesOnly()
	{
		var box = new Rectangle(0, 0, 10, 10);
		Assert.True(box.Contains(new Rectangle(0, 0, 10, 10)));
		Assert.True(box.Contains(new Rectangle(2, 3, 4, 5)));
		Assert.False(box.Contains(new Rectangle(5, 5, 6, 2)));
	}

	[Fact]
	public void PointInConcavePolygon()
	{
		// An L shape: the notch at the top right is outside.
		Vector2[] shape = { new Vector2(0, 0), new Vector2(4, 0), new Vector2(4, 2), new Vector2(2, 2), new Vector2(2, 4), new Vector2(0, 4) };
		Assert.True(GeometryUtil.IsPointInPolygon(shape, new Vector2(1, 3)));
		Assert.True(GeometryUtil.IsPointInPolygon(shape, new Vector2(3, 1)));
		Assert.False(GeometryUtil.IsPointInPolygon(shape, new Vector2(3, 3)));
		Assert.False(GeometryUtil.IsPointInPolygon(shape, new Vector2(5, 1)));
	}

	[Fact]
	public void CurveInterpolatesBetweenPointsAndRepeatsPastTheEnd()
	{
		long[][] curve = { new long[] { 0, 0 }, new long[] { 10, 100 } };
		Assert.Equal(50.0, GeometryUtil.InterpolateCurve(curve, 5));
		Assert.Equal(100.0, GeometryUtil.InterpolateCurve(curve, 10));
		Assert.Equal(150.0, GeometryUtil.InterpolateCurve(curve, 15));
	}
}
