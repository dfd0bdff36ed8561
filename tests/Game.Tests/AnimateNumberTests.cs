using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	public class AnimateNumberTests : EngineTest
	{
		[Fact]
		public void CountsUpOnTheLabelAfterTheWaitThenRemovesItself()
		{
			UILabel label = new GameObject("score").AddComponent<UILabel>();

			AnimateNumber.Animate(label, 0, 500, 0.5f, 1f, 0.2f, 4, "x");
			Assert.Equal("x0000", label.text);

			Player.Run(20);
			Assert.Equal("x0000", label.text);
			Assert.Equal(0.2f, label.alpha, 3);

			Player.Run(50);
			int shown = int.Parse(label.text.Substring(1));
			Assert.InRange(shown, 1, 499);
			Assert.Equal(1f, label.alpha, 3);

			Player.Run(30);
			Assert.Equal("x0500", label.text);
			Assert.Null(label.GetComponent<AnimateNumber>());
		}
	}
}
