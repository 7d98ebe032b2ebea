using System.Collections.Generic;
using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class NetworkCardInfoTests
    {
        [Test]
        public void CardsListAndRoundTripThroughTheBase36Text()
        {
            var cards = NetworkCardInfo.GetNetworkCardInfos();
            // The system may have no cards, so one made-up card is added to give the list a known
            // entry.
            cards.Add(new NetworkCardInfo(0x001A2B3C4D5EL, "eth9=made up card"));

            foreach (var card in cards)
                Assert.AreEqual(10, card.MacText.Length, card.Info);
            // 0x001A2B3C4D5E ≈ 1.124e11 needs eight digits and is padded with two zeros.
            Assert.AreEqual("001FMSSO66", cards[cards.Count - 1].MacText);

            var back = NetworkCardInfo.ListFromString(NetworkCardInfo.ListToString(cards));

            Assert.AreEqual(cards.Count, back.Count);
            for (var i = 0; i < cards.Count; i++)
            {
                Assert.AreEqual(cards[i].Mac, back[i].Mac);
                Assert.AreEqual(cards[i].Info, back[i].Info);
            }
        }
    }
}
