#!/usr/bin/env bash
# Remplaçant local du serveur média : OpenSSH (paquet Debian openssh-server) sur 127.0.0.1:22,
# avec le compte que le code nomme et l'hôte media1.mediastore.example pointé sur 127.0.0.1.
# À lancer en root ; peut être relancé sans dommage.
set -e

if [ ! -x /usr/sbin/sshd ]; then
    apt-get update
    apt-get install -y openssh-server
fi

id mediauser >/dev/null 2>&1 || useradd -m -s /bin/bash mediauser
echo 'mediauser:YOUR_SFTP_PASSWORD' | chpasswd

grep -q 'media1.mediastore.example' /etc/hosts || echo '127.0.0.1 media1.mediastore.example' >> /etc/hosts

mkdir -p /run/sshd
ssh-keygen -A
# Le port est essayé plutôt que pgrep, qui compte aussi les sshd zombies.
(: < /dev/tcp/127.0.0.1/22) 2>/dev/null || /usr/sbin/sshd -o ListenAddress=127.0.0.1 -o Port=22 -o PasswordAuthentication=yes
