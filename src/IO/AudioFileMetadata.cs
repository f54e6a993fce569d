/*
 * Value type holding the tag text and album art for an exported file. As a struct it is copied on
 * every assignment, so edits to a copy do not reach the original.
 */
using AudioNote.Util;


namespace AudioNote.IO
{
    struct AudioFileMetadata
    {
        public enum AlbumArtFormats
        {
            Jpeg,
            Png
        }

        string album;
        string artist;
        string title;
        string lyrics;
        ImageSetBase albumArt;
        AlbumArtFormats albumArtFormat;

        public string Album
        {
            get
            {
                return this.album;
            }

            set
            {
                this.album = value;
            }
        }

        public string Artist
        {
            get
            {
                return this.artist;
            }

            set
            {
                this.artist = value;
            }
        }

        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                this.title = value;
            }
        }

        public string Lyrics
        {
            get
            {
                return this.lyrics;
            }

            set
            {
                this.lyrics = value;
            }
        }

        public ImageSetBase AlbumArt
        {
            get
            {
                return this.albumArt;
            }

            set
            {
                this.albumArt = value;
            }
        }

        public AlbumArtFormats AlbumArtFormat
        {
            get
            {
                return this.albumArtFormat;
            }

            set
            {
                this.albumArtFormat = value;
            }
        }

        /// <summary>
        /// True when all four text fields are null. Album art and its format are ignored, so
        /// metadata holding only art counts as empty and AudioExporter sends no tags for it.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return this.album == null && this.artist == null && this.title == null && this.lyrics == null;
            }
        }

        /// <summary>
        /// Lyrics and art start null and the art format starts as Jpeg. A default-constructed value
        /// also has every field null and the format Jpeg, since Jpeg is the enum's zero value.
        /// </summary>
        public AudioFileMetadata(string album, string artist, string title)
        {
            this.album = album;
            this.artist = artist;
            this.title = title;
            this.lyrics = null;
            this.albumArt = null;
            this.albumArtFormat = AlbumArtFormats.Jpeg;
        }
    }
}
