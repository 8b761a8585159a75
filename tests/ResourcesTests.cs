/*
 * Expects Resources_Ssms to have 37 public static Bitmap properties, and each must load a Bitmap
 * rather than null.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using SqlAssist;
using Xunit;

public class ResourcesTests {
	[Fact]
	public void EveryMenuIconIsABitmap() {
		var icons = typeof(Resources_Ssms).GetProperties(BindingFlags.Public | BindingFlags.Static)
			.Where(p => p.PropertyType == typeof(Bitmap)).ToList();
		Assert.Equal(37, icons.Count);
		foreach (var icon in icons)
			Assert.IsType<Bitmap>(icon.GetValue(null));
	}
}
