/*
 * Bundles live category and channel lists into one record value.
 */
using System.Collections.Generic;
using CalmeLio.Models;

namespace CalmeLio.Services;

public sealed record LiveCatalog(List<LiveCategory> Categories, List<LiveStream> Channels);
