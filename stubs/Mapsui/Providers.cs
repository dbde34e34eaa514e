// Stand-in for the Mapsui package (2.x API, not served here): features and the in-memory provider.
using System;
using System.Collections;
using System.Collections.Generic;
using Mapsui.Geometries;

namespace Mapsui.Providers
{
	public interface IFeature
	{
		IGeometry Geometry { get; set; }
	}

	public class Feature : IFeature
	{
		public IGeometry Geometry { get; set; }
	}

	public class Features : IEnumerable<IFeature>
	{
		readonly List<IFeature> features = new List<IFeature>();

		public void Add(IFeature feature) => features.Add(feature ?? throw new ArgumentNullException(nameof(feature)));

		public IEnumerator<IFeature> GetEnumerator() => features.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class MemoryProvider
	{
		readonly List<IFeature> features;

		public MemoryProvider(IEnumerable<IFeature> features)
		{
			this.features = new List<IFeature>(features ?? throw new ArgumentNullException(nameof(features)));
		}

		/// <summary>
		/// Returns every stored feature unfiltered; Mapsui's MemoryProvider serves them through
		/// GetFeaturesInView, filtered to the requested extent.
		/// </summary>
		public IEnumerable<IFeature> GetFeatures() => features;
	}
}
