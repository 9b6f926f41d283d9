/*
 * Update payload with exactly the members of ConstructionObjectCreateDto, since it adds none.
 */
using IxneNia.Models.Clients;

namespace IxneNia.Models.Objects
{
    public class ConstructionObjectUpdateDto : ConstructionObjectCreateDto
    {
    }
}
