using System;
using Xamarin.InsightsCore.States;

namespace Xamarin.InsightsCore
{
	internal class FuzzyNetworkChangeEventArgs : EventArgs
	{
		public FuzzyNetworkChangeEventArgs(FuzzyNetworkState state)
		{
			State = state;
		}

		public FuzzyNetworkChangeEventArgs(FuzzyNetworkState state, string detailedState) : this(state)
		{
			DetailedState = detailedState;
		}

		public FuzzyNetworkState State { get; private set; }

		/// <summary>
		/// One of States.Network, or null when only the coarse state was given.
		/// </summary>
		public string DetailedState { get; private set; }
	}
}
