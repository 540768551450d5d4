/*
 * Checks two parts of the list library. ColumnTextProperty must read a property's column caption
 * from its attribute, whether given a type or a live object whose runtime type is derived. The
 * custom scroll bars must construct and dispose with a default maximum of 100.
 */
using SeldeTec.SuperList;
using SeldeTec.SuperList.Utility;
using Xunit;

namespace ExcelExportLib.Tests
{
    public class SuperListTests
    {
        class Feed
        {
            [ColumnTextProperty(Name = "Feed title")]
            public string Title { get; set; }

            public int Unread { get; set; }
        }

        class NewsFeed : Feed
        {
            [ColumnTextProperty(Name = "Site")]
            public string Site { get; set; }
        }

        [Fact]
        public void ReadsColumnCaptionByTypeAndByObject()
        {
            Assert.Equal("Feed title", ColumnTextProperty.GetPropertyTextValue(typeof(Feed), "Title"));
            // A property without the attribute and a name the type lacks both give an empty
            // string, not an exception.
            Assert.Equal("", ColumnTextProperty.GetPropertyTextValue(typeof(Feed), "Unread"));
            Assert.Equal("", ColumnTextProperty.GetPropertyTextValue(typeof(Feed), "Missing"));
            // The variable is typed Feed but holds a NewsFeed, so Site is found only through the
            // object's runtime type, and Title shows that inherited attributes count too.
            Feed feed = new NewsFeed();
            Assert.Equal("Site", ColumnTextProperty.GetPropertyTextValue((object)feed, "Site"));
            Assert.Equal("Feed title", ColumnTextProperty.GetPropertyTextValue((object)feed, "Title"));
        }

        [Fact]
        public void ScrollBarsConstruct()
        {
            using (CustomHScrollBar h = new CustomHScrollBar())
            using (CustomVScrollBar v = new CustomVScrollBar())
            {
                Assert.Equal(100, h.Maximum);
                Assert.Equal(100, v.Maximum);
            }
        }
    }
}
