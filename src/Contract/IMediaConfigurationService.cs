/*
 * Declares the service contract that turns a file path into media configuration entries.
 */
using System.Collections.Generic;
using EVVEVAN.Redesign.PsdbService.Service.Model;

namespace EVVEVAN.Redesign.PsdbService.Service.Contract
{
    public interface IMediaConfigurationService
    {
        IEnumerable<MediaConfiguration> GetMediaConfigurations(string filepath);
    }
}
