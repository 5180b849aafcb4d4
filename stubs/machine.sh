# Sourced by test.sh, start.sh and example.sh, after they set OUT: sets up the simulated machine
# for one run.
# A writable copy of the machine's registry (stubs/Registry; Mono writes into it), with the
# install folder ($OUT) filled in, and a home folder of its own for the user's settings (HKCU).
MACHINE=$(mktemp -d)
cp -r "$(dirname "$0")/stubs/Registry" "$MACHINE/registry"
grep -rl @INSTALLDIR@ "$MACHINE/registry" | xargs -r sed -i "s#@INSTALLDIR@#$OUT#g"
mkdir -p "$MACHINE/home/.local/share"
export MONO_REGISTRY_PATH="$MACHINE/registry"
export HOME="$MACHINE/home"
# The library writes Windows paths (backslashes); Mono maps them to this file system.
export MONO_IOMAP=all
