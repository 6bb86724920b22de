/*
 * Checks Matrix built from scale, offset and angle (ModifyMatrix) or from six values (SetMatrix):
 * applying it, inverting it, multiplying matrices and testing for identity. Point3D arithmetic and
 * distance are checked as well.
 */
using CalriNo.CommonLib.General;
using Xunit;

// C7: Matrix and Point3D.
public class GeometryTests
{
    [Fact]
    public void RotationScaleOffsetAppliesAndInverts()
    {
        Matrix oRot = new Matrix();
        oRot.ModifyMatrix(2, 2, 10, -5, 90);
        // (1,3) scaled by 2 is (2,6), turned 90 degrees clockwise is (6,-2) and offset by (10,-5)
        // is (16,-7).
        Point3D oPt = oRot.ApplyTransform(new Point3D(1, 3, 0));
        Assert.Equal(16, oPt.X, 9);
        Assert.Equal(-7, oPt.Y, 9);

        Point3D oBack = oRot.SetToInverse().ApplyTransform(oPt);
        Assert.Equal(1, oBack.X, 9);
        Assert.Equal(3, oBack.Y, 9);
        // A product with the inverse gives the identity.
        Assert.True((oRot * oRot.SetToInverse()).IsIdentity());
        Assert.False(oRot.IsIdentity());
    }

    [Fact]
    public void ProductAppliesTheLeftOperandFirst()
    {
        Matrix oShift = new Matrix();
        oShift.SetMatrix(1, 0, 0, 1, 5, 0);
        Matrix oScale = new Matrix();
        oScale.ModifyMatrix(3, 3, 0, 0, 0);
        Point3D oPt = (oShift * oScale).ApplyTransform(new Point3D(1, 1, 0));
        // shift, then scale: ((1 + 5) * 3, 3)
        Assert.Equal(18, oPt.X, 9);
        Assert.Equal(3, oPt.Y, 9);
    }

    [Fact]
    public void SixValueMatricesInvertAndNegativeAnglesTurn()
    {
        Matrix oAffine = new Matrix();
        // Scale 2 with offset (4,6) in the array form.
        oAffine.SetMatrix(new double[] { 2, 0, 0, 2, 4, 6 });
        Point3D oBack = oAffine.SetToInverse().ApplyTransform(oAffine.ApplyTransform(new Point3D(1, 3, 0)));
        Assert.Equal(1, oBack.X, 9);
        Assert.Equal(3, oBack.Y, 9);
        Matrix oPlain = new Matrix();
        oPlain.SetMatrix(1, 0, 0, 1, 0, 0);
        Assert.True(oPlain.IsIdentity());

        // -90 degrees turns as 270 does.
        Matrix oTurn = new Matrix();
        // A positive angle turns clockwise, so -90 takes (1,0) to (0,1).
        oTurn.ModifyMatrix(1, 1, 0, 0, -90);
        Point3D oPt = oTurn.ApplyTransform(new Point3D(1, 0, 0));
        Assert.Equal(0, oPt.X, 9);
        Assert.Equal(1, oPt.Y, 9);
    }

    [Fact]
    public void PointArithmeticAndDistance()
    {
        Point3D oA = new Point3D(1, 2, 2);
        Point3D oB = new Point3D(-2, -2, 2);
        // √(3² + 4² + 0²) = 5.
        Assert.Equal(5, Point3D.Distance(oA, oB), 9);
        Point3D oSum = oA + oB;
        Assert.Equal(-1, oSum.X);
        Assert.Equal(4, (oA - oB).Y);
        Assert.Equal(2, Point3D.Abs(oB).X);
    }
}
