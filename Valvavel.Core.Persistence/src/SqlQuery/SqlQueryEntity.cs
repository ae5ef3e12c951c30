/*
 * Pairs an ISelectInfo with the paging values Skip, Take and Top, each starting at -1. Clone
 * copies the three numbers into a new instance that shares the same ISelectInfo reference.
 */
using System;

namespace Valvavel.Core.Persistence.SqlQuery
{
    public class SqlQueryEntity : IQueryEntityPagingParameters, ICloneable
    {
        private readonly ISelectInfo _selectInfo;
        private int _skip = -1;
        private int _take = -1;
        private int _top = -1;

        public SqlQueryEntity(ISelectInfo selectInfo)
        {
            _selectInfo = selectInfo;
        }

        public ISelectInfo SelectInfo
        {
            get { return _selectInfo; }
        }

        public int Skip
        {
            get { return _skip; }
            set { _skip = value; }
        }

        public int Take
        {
            get { return _take; }
            set { _take = value; }
        }

        public int Top
        {
            get { return _top; }
            set { _top = value; }
        }

        public object Clone()
        {
            // The object initializer runs after the constructor, so the copied values replace the
            // -1 defaults.
            return new SqlQueryEntity(_selectInfo) {Skip = _skip, Take = _take, Top = _top};
        }
    }
}
