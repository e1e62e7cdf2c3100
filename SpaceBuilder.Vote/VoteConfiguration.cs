/*
 * Holds the vote application's settings, read once in the constructor from attributes of its
 * configuration XML element. Any attribute that is missing, or any int attribute that fails to
 * parse, leaves that setting at its default. Instance fetches the shared object registered under
 * "Vote", and VoteEventManager reads its ApplicationElement to load event modules.
 */
using System;
using System.Xml.Linq;
using SpaceBuilder.Common;

namespace SpaceBuilder.Vote
{
    public class VoteConfiguration : ApplicationConfiguration
    {
        public static VoteConfiguration Instance()
        {
            // The as cast gives null when the object registered under "Vote" is not a
            // VoteConfiguration.
            return ApplicationConfigurations.Instance().GetConfig("Vote") as VoteConfiguration;
        }

        /// <summary>
        /// These initializers are the defaults that apply when the element or an attribute is
        /// absent.
        /// </summary>
        private int _threadsPerPage = 20;
        private int _commentsPerPage = 50;
        private int _maxLengthPerReply = 6000;
        private int _maxVoteOptionCount = 30;
        private bool _enableAutoCreate = true;
        public VoteConfiguration(XElement xElement)
            : base(xElement)
        {
            // A null element leaves every field at its default, but the base constructor still
            // receives it.
            if (xElement != null)
            {
                var xAttribute = xElement.Attribute("threadsPerPage");
                if (xAttribute != null)
                {
                    // The empty catch swallows FormatException and OverflowException, so the
                    // default stays; for example threadsPerPage="abc" leaves 20. The three blocks
                    // below follow the same pattern.
                    try
                    {
                        _threadsPerPage = int.Parse(xAttribute.Value);
                    }
                    catch
                    {
                    }
                }


                xAttribute = xElement.Attribute("commentsPerPage");
                if (xAttribute != null)
                {
                    try
                    {
                        _commentsPerPage = int.Parse(xAttribute.Value);
                    }
                    catch
                    {
                    }
                }

                xAttribute = xElement.Attribute("maxLengthPerReply");
                if (xAttribute != null)
                {
                    try
                    {
                        _maxLengthPerReply = int.Parse(xAttribute.Value);
                    }
                    catch
                    {
                    }
                }

                xAttribute = xElement.Attribute("maxVoteOptionCount");
                if (xAttribute != null)
                {
                    try
                    {
                        _maxVoteOptionCount = int.Parse(xAttribute.Value);
                    }
                    catch
                    {
                    }
                }

                xAttribute = xElement.Attribute("enableAutoCreate");
                // Unlike the int settings, TryParse writes false into the field when the text is
                // not a boolean, so enableAutoCreate="yes" yields false rather than keeping true.
                // The match ignores case, so "True" is accepted.
                if (xAttribute != null) bool.TryParse(xAttribute.Value, out _enableAutoCreate);

            }
        }


        public int ThreadsPerPage
        {
            get
            {
                return _threadsPerPage;
            }
            set
            {
                _threadsPerPage = value;
            }
        }

        public int CommentsPerPage
        {
            get
            {
                return _commentsPerPage;
            }
            set
            {
                _commentsPerPage = value;
            }
        }

        public int MaxLengthPerReply
        {
            get
            {
                return _maxLengthPerReply;
            }
            set
            {
                _maxLengthPerReply = value;
            }
        }

        /// <summary>
        /// Reads are clamped to at least 2, so a stored 0 or 1 reads as 2. The setter and the
        /// constructor store the raw value unchanged.
        /// </summary>
        public int MaxVoteOptionCount
        {
            get
            {
                if (_maxVoteOptionCount < 2) return 2;
                return _maxVoteOptionCount;
            }
            set
            {
                _maxVoteOptionCount = value;
            }
        }

        public bool EnableAutoCreate
        {
            get
            {
                return _enableAutoCreate;
            }
            set
            {
                _enableAutoCreate = value;
            }
        }
    }
}
