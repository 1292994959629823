// Stand-in for the barcode library Aspose.BarCode (paid: not used): BarCodeReader reads every
// barcode of an image file or an image stream by handing the bitmap to ZXing.Net
// (BarcodeReader.DecodeMultiple, TryHarder, all formats), then steps through the results with
// Read(). License.SetLicense only records the file name: it is the library's own licence,
// not the program's. Only the members the code calls.
using System;
using System.Drawing;
using System.IO;
using ZXing;

namespace Aspose.BarCode
{
	/// <summary>The barcode library's licence: SetLicense records the name of the file, nothing more.</summary>
	public class License
	{
		public string FileName { get; private set; }

		public void SetLicense(string licenseName)
		{
			FileName = licenseName;
		}
	}
}

namespace Aspose.BarCode.BarCodeRecognition
{
	/// <summary>Which barcodes to look for. BarCode: every format the reader knows.</summary>
	public enum BarCodeReadType
	{
		BarCode
	}

	/// <summary>Reads the barcodes of one image; Read() moves to the next one found.</summary>
	public class BarCodeReader : IDisposable
	{
		private readonly Result[] _results;
		private int _current = -1;

		public BarCodeReader(string filename, BarCodeReadType readType)
			: this(new MemoryStream(File.ReadAllBytes(filename)), readType)
		{
		}

		/// <summary>Reads the image in the stream from its current position; the stream stays the caller's.</summary>
		public BarCodeReader(Stream stream, BarCodeReadType readType)
		{
			MemoryStream copy = new MemoryStream();
			stream.CopyTo(copy);
			copy.Position = 0;
			using (Image image = Image.FromStream(copy))
			using (Bitmap bitmap = new Bitmap(image))
			{
				BarcodeReader reader = new BarcodeReader { AutoRotate = true };
				reader.Options.TryHarder = true;
				_results = reader.DecodeMultiple(bitmap) ?? new Result[0];
			}
		}

		/// <summary>Moves to the next barcode; false when there is none left.</summary>
		public bool Read()
		{
			if (_current + 1 >= _results.Length)
				return false;
			_current++;
			return true;
		}

		public string GetCodeText()
		{
			return Current.Text;
		}

		public byte[] GetCodeBytes()
		{
			return Current.RawBytes;
		}

		/// <summary>The barcode's rotation in degrees, as the reader found it (0 when upright).</summary>
		public float GetAngle()
		{
			object orientation;
			if (Current.ResultMetadata != null && Current.ResultMetadata.TryGetValue(ResultMetadataType.ORIENTATION, out orientation))
				return Convert.ToSingle(orientation);
			return 0f;
		}

		/// <summary>The check digit of EAN and UPC codes (the last digit of the text); "" for other formats.</summary>
		public string GetCheckSum()
		{
			switch (Current.BarcodeFormat)
			{
				case BarcodeFormat.EAN_8:
				case BarcodeFormat.EAN_13:
				case BarcodeFormat.UPC_A:
				case BarcodeFormat.UPC_E:
					return string.IsNullOrEmpty(Current.Text) ? "" : Current.Text.Substring(Current.Text.Length - 1);
				default:
					return "";
			}
		}

		public void Dispose()
		{
		}

		private Result Current
		{
			get
			{
				if (_current < 0 || _current >= _results.Length)
					throw new InvalidOperationException("Read() has not found a barcode.");
				return _results[_current];
			}
		}
	}
}
