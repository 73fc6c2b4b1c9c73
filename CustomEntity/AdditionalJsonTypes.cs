namespace CustomEntity
{
    /// <summary>
    /// No JsonProperty attributes are set here, so members bind by their own names.
    /// </summary>
    public class AdditionalJsonTypes
    {
        public class AdditionalContent
        {
            public int Id { get; set; }

            public int Type { get; set; }

            public string Title { get; set; }

            public string ShortDescription { get; set; }

            public string SourceData { get; set; }

            public int PageNumber { get; set; }
        }

        public class ListAdditional
        {
            public int Id { get; set; }

            /// <summary>
            /// This PageNumber is text, while AdditionalContent.PageNumber is an int.
            /// </summary>
            public string PageNumber { get; set; }

            public AdditionalContent[] AdditionalContent { get; set; }

            public string Exercise { get; set; }
        }
    }
}
