/*
 * Serializable record of one day number plus two sent flags, one for once-a-day sending and one
 * for hourly sending. MailManage writes and reads it as XML, which needs the public parameterless
 * constructor and the public read/write properties.
 */
using System;

namespace KansokuMailSnd1
{
    enum datekind { yymmdd, yymm, mmdd };

    [Serializable]
    public class DayTable
    {
        private int m_dayint;
        private bool m_issentonce;
        private bool m_issentevery;

        public DayTable()
        {
            m_issentonce = false;
            m_issentevery = false;
        }
        public int dayint
        {
            get { return m_dayint; }
            set { m_dayint = value; }
        }
        public bool issentonce
        {	//once
            get { return m_issentonce; }
            set { m_issentonce = value; }
        }
        public bool issentevery
        {	//一時間毎
            get { return m_issentevery; }
            set { m_issentevery = value; }
        }
        /// <summary>
        /// Returns the once-a-day flag when isonce is true and the hourly flag otherwise.
        /// </summary>
        public bool isSent(bool isonce)
        {
            return (isonce) ? m_issentonce : m_issentevery;
        }
        public void setIsSent(bool issentonce, bool issents)
        {
            m_issentonce = issentonce;
            m_issentevery = issents;
        }
    }
}
