using System;
namespace CalriNo.CommonLib.General
{
	/// <summary>
	/// This is a 3x3 matrix stored row by row in nine doubles. Only the top two rows are used for
	/// 2D affine transforms.
	/// </summary>
	public class Matrix
	{
		#region Private Data
		/// <summary>
		/// The coefficient parts of the matrix. This array contains a packed representation of a [3][3]
		/// space. The following information is based on a [3][3] array indexing the contents of the array.
		/// Note that the X,Y,1 points in the image are reperesented in matrix form as:
		/// [X]
		/// [Y]
		/// [1]
		/// And therefore, the [0][0], [0][1], [1][0] and [1][1] coefficients control both the rotation
		/// and scaling of the path. In addition, the implicit divide is at the [2][2] element in the
		/// matrix, and the [0][2] and [1][2] coefficients control the offsetting of the path. The other
		/// coefficients are typically zero.
		/// </summary>
		private double[] m_dC;
		#endregion

		#region Construction

		/// <summary>
		/// This constructor creates an empty instance of the object.
		/// </summary>
		public Matrix()
		{
			this.m_dC = new double[9];
			Array.Clear(this.m_dC, 0, 9);
		}
		#endregion

		#region Public Data Members

		/// <summary>
		/// The [0][0] coefficient.
		/// </summary>
		public double A
		{
			get { return this.m_dC[0]; }
		}

		/// <summary>
		/// This B coefficient.
		/// </summary>
		public double B
		{
			get { return this.m_dC[1]; }
		}

		/// <summary>
		/// This C coefficient.
		/// </summary>
		public double C
		{
			get { return this.m_dC[3]; }
		}

		/// <summary>
		/// This D coefficient.
		/// </summary>
		public double D
		{
			get { return this.m_dC[4]; }
		}

		/// <summary>
		/// Indexer to randomly access the matrix coeffients.
		/// </summary>
		public double this[int index]
		{
			// The index runs from 0 to 8 in row-major order, so [3*row + col]. Anything outside
			// that range throws.
			set { this.m_dC[index] = value; }
			get { return this.m_dC[index]; }
		}

		/// <summary>
		/// The X offset coefficient.
		/// </summary>
		public double Xo
		{
			get { return this.m_dC[2]; }
		}

		/// <summary>
		/// The Y offset coefficient.
		/// </summary>
		public double Yo
		{
			get { return this.m_dC[5]; }
		}
		#endregion

		#region Matrix Transforms 
		/// <summary>
		/// This function translates the 'point' provided by the calling function by the
		/// transform specified in this matrix. The resulting translated point is returned.
		/// </summary>
		public Point3D ApplyTransform(Point3D poPt)
		{
			// Z is left at 0 and the third row is ignored, so no perspective divide is applied.
			Point3D		loRet = new Point3D(0, 0, 0);

			loRet.X = (this.m_dC[0] * poPt.X) + (this.m_dC[1] * poPt.Y) + this.m_dC[2];
			loRet.Y = (this.m_dC[3] * poPt.X) + (this.m_dC[4] * poPt.Y) + this.m_dC[5];
			return loRet;
		}
		#endregion

		#region Matrix Checks
		/// <summary>
		/// This function checks to see if the matrix is set to identity (no transform).
		/// </summary>
		public bool IsIdentity()
		{
			// Exact floating-point comparison is used, so a matrix built from computed trig
			// values, such as 360 degrees, may not count as identity.
			if (this.m_dC[0] != 1.0)
				return false;
			if (this.m_dC[1] != 0.0)
				return false;
			if (this.m_dC[2] != 0.0)
				return false;
			if (this.m_dC[3] != 0.0)
				return false;
			if (this.m_dC[4] != 1.0)
				return false;
			if (this.m_dC[5] != 0.0)
				return false;
			if (this.m_dC[6] != 0.0)
				return false;
			if (this.m_dC[7] != 0.0)
				return false;
			if (this.m_dC[8] != 1.0)
				return false;

			return true;
		}
		#endregion

		#region Matrix Modifiers

		/// <summary>
		/// This function operates on a transformation matrix by setting its translation
		/// matrix to the values provided in the call to this function. The actual translation
		/// matrix in this object is completely replaced by this function. As such, the operation
		/// of this function is independent of the previously contained tranlsation matrix.
		/// </summary>
		public void ModifyMatrix(double pdScaleX, double pdScaleY, double pdOffsetX, double pdOffsetY, double pdRotation)
		{
			double	dCos, dSin;
			double	dRadians;

			//Set the matrix to zeroes.
			Array.Clear(this.m_dC, 0, 9);

			// A rotation of 0 leaves cos at 1 and sin at 0, so there is no rotation.
			dCos = 1;
			dSin = 0;

			//Encoded trig values.
			if (pdRotation == 90.0)
			{
				dCos = 0;
				dSin = 1;
			}
			else if (pdRotation == 180.0)
			{
				dCos = -1;
				dSin = 0;
			}
			else if (pdRotation == 270.0)
			{
				dCos = 0;
				dSin = -1;
			}
			//Compute trig values based on angle.
			else if (pdRotation != 0)
			{
				// Degrees are converted to radians by multiplying by pi/180. For example, 45 gives
				// about 0.7854.
				dRadians = pdRotation * 0.017453292519943295;
				dCos = Math.Cos(dRadians);
				dSin = Math.Sin(dRadians);
			}

			//Populate translation matrix.
			this.m_dC[0] = pdScaleX * dCos;
			// With scale 2 and 90 degrees, A=0, B=2, C=-2, D=0. B uses ScaleY while C uses ScaleX.
			this.m_dC[1] = pdScaleY * dSin;
			this.m_dC[2] = pdOffsetX;
			this.m_dC[3] = pdScaleX * -dSin;
			this.m_dC[4] = pdScaleY * dCos;
			this.m_dC[5] = pdOffsetY;
			this.m_dC[8] = 1;
		}
		
		#endregion

		#region Matrix Operators

		/// <summary>
		/// This method overloads the '*' operator so that when matrices are jammed together,
		/// the resulting matrix is calculated (well, in this case a new matrix is constructed
		/// and returned.
		/// </summary>
		public static Matrix operator * (Matrix poSource1, Matrix poSource2)
		{
			Matrix	loRet = new Matrix();
    
			for(int i=0; i< 3; i++)
			{
				for (int j=0; j < 3; j++)
				{
					for (int k=0; k < 3; k++)
					{
						// Element [i][j] sums Source1[k][j]*Source2[i][k], which equals (Source2 x
						// Source1)[i][j], so the operands are applied in reverse order.
						loRet[(3 * i) + j] = (loRet[(3 * i) + j]) + (poSource1[(3 * k) + j] * poSource2[(3 * i) + k]);
					}
				}
			}
			return loRet;
		}

		/// <summary>
		/// This function sets the matrix values of this object to those contained in
		/// the 6 numbers provided as input.
		/// </summary>
		public void SetMatrix(double A, double B, double C, double D, double Xo, double Yo)
		{
			Array.Clear(this.m_dC, 0, 9);

			this.m_dC[0] = A;
			this.m_dC[1] = B;
			this.m_dC[2] = Xo;
			this.m_dC[3] = C;
			this.m_dC[4] = D;
			this.m_dC[5] = Yo;
			this.m_dC[8] = 1;
		}

		/// <summary>
		/// This function sets the matrix values of this object to those contained in
		/// the 6 numbers provided as input.
		/// </summary>
		public void SetMatrix(double[] affineTransform)
		{
			Array.Clear(this.m_dC, 0, 9);

			this.m_dC[0] = affineTransform[0];
			this.m_dC[1] = affineTransform[1];
			// The input order is a, b, c, d, x-offset, y-offset. Entries 4 and 5 are the offsets.
			this.m_dC[2] = affineTransform[4];
			this.m_dC[3] = affineTransform[2];
			this.m_dC[4] = affineTransform[3];
			this.m_dC[5] = affineTransform[5];
			this.m_dC[8] = 1;
		}

		/// <summary>
		/// This function sets the internal translation matrix to the identity transform.
		/// </summary>
		public void SetToIdentity()
		{
			// Element [8] is set to 1 here, as in SetMatrix, so a full 3x3 inverse is defined.
			Array.Clear(this.m_dC, 0, 9);

			this.m_dC[0] = 1;
			this.m_dC[4] = 1;
			this.m_dC[8] = 1;
		}

		/// <summary>This function calculates the inverse of the matrix
		/// and returns it as a new matrix. The matrix contained in this
		/// object is left unchanged.
		/// </summary>
		public Matrix SetToInverse()
		{
			// det holds the reciprocal of the determinant. A singular matrix gives infinity or NaN,
			// with no exception.
			double	det = 1.0/(this.m_dC[0]*(this.m_dC[4]*this.m_dC[8] - this.m_dC[5]*this.m_dC[7])
								-this.m_dC[1]*(this.m_dC[3]*this.m_dC[8] - this.m_dC[5]*this.m_dC[6])
								+this.m_dC[2]*(this.m_dC[3]*this.m_dC[7] - this.m_dC[4]*this.m_dC[6]));

			Matrix	loRet = new Matrix();
			// Each entry is the matching cofactor of the transposed matrix times det. The letters
			// name the source positions a to i in column-major order.
			loRet[0] = det * (this.m_dC[4]*this.m_dC[8] - this.m_dC[5]*this.m_dC[7]);//a
			loRet[1] = -det * (this.m_dC[1]*this.m_dC[8] - this.m_dC[2]*this.m_dC[7]);//d
			loRet[2] = det * (this.m_dC[1]*this.m_dC[5] - this.m_dC[2]*this.m_dC[4]);//g
			loRet[3] = -det *(this.m_dC[3]*this.m_dC[8] - this.m_dC[5]*this.m_dC[6]);//b
			loRet[4] = det *(this.m_dC[0]*this.m_dC[8] - this.m_dC[2]*this.m_dC[6]);//e
			loRet[5] = -det *(this.m_dC[0]*this.m_dC[5] - this.m_dC[2]*this.m_dC[3]);//h
			loRet[6] = det * (this.m_dC[3]*this.m_dC[7] - this.m_dC[4]*this.m_dC[6]);//c
			loRet[7] = -det * (this.m_dC[0]*this.m_dC[7] - this.m_dC[1]*this.m_dC[6]);//f
			loRet[8] = det * (this.m_dC[0]*this.m_dC[4] - this.m_dC[1]*this.m_dC[3]);//i

			return loRet;
		}
		#endregion
	}
}
