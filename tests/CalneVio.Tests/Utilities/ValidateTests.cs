/*
 * Checks that each Validate guard throws its expected exception type, and that NotDisposed reports
 * a disposed DisposableBase subclass by name.
 */
using System;
using Torrora.Common.Utilities;
using Xunit;

namespace CalneVio.Tests.Utilities
{
    public class ValidateTests
    {
        private sealed class Resource : DisposableBase
        {
            public void Use()
            {
                Validate.NotDisposed(this);
            }
        }

        [Fact]
        public void FailingGuardsThrowTheDocumentedExceptions()
        {
            // Null and empty strings fail with different exception types.
            Assert.Throws<ArgumentNullException>(() => Validate.ParamNotNullOrEmpty((string)null, "name"));
            Assert.Throws<ArgumentOutOfRangeException>(() => Validate.ParamNotNullOrEmpty("", "name"));
            // The upper bound 10 is accepted and 11 is rejected, so the range is inclusive.
            Validate.ParamWithinRange(10L, 0L, 10L, "value");
            Assert.Throws<ArgumentOutOfRangeException>(() => Validate.ParamWithinRange(11L, 0L, 10L, "value"));
            // Offset 8 plus length 4 reaches 12, past the end of the 10-byte array.
            Assert.Throws<ArgumentOutOfRangeException>(() => Validate.ParamOffsetAndLength(new byte[10], 8, 4, "b", "o", "l"));
            Assert.Throws<InvalidOperationException>(() => Validate.AssertIsTrue<InvalidOperationException>(false));
        }

        [Fact]
        public void NotDisposedThrowsObjectDisposedAfterDispose()
        {
            var resource = new Resource();
            resource.Use();
            resource.Dispose();

            var e = Assert.Throws<ObjectDisposedException>(() => resource.Use());
            // ObjectName carries the type name of the disposed object.
            Assert.Contains(nameof(Resource), e.ObjectName);
        }
    }
}
